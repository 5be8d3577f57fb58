/*
 * Judges whether a defense's repair can be queued and returns one of a closed set of verdict
 * records. Judge checks queue states, damage, a given block reason, stamina and the supplied
 * material budget in that order, and the first failing check decides the verdict.
 */
using System.Collections.Generic;
using System.Linq;

namespace DefenseManager.Core;

public sealed record Need(int ItemId, string ItemName, int Missing);

/// Whether a defense's repair can be queued, and if not, why.
public abstract record RepairVerdict
{
    /// <summary>
    /// The private constructor keeps the verdict set closed, so only the nested records can derive
    /// from it.
    /// </summary>
    private RepairVerdict() { }

    /// Nothing stands in the way of the repair.
    public sealed record Allowed : RepairVerdict;

    /// Nothing is down. Not a refusal.
    public sealed record Undamaged : RepairVerdict;

    /// The defense is already on a repair queue. Not a refusal.
    public sealed record AlreadyQueued : RepairVerdict;

    /// The defense is on a removal queue - there is nothing to repair.
    public sealed record QueuedForRemoval : RepairVerdict;

    /// The repair can't be started, for the given reason.
    public sealed record Blocked(string Reason) : RepairVerdict;

    /// The only case that names materials: what the budget lacks for the cost.
    public sealed record Short(IReadOnlyList<Need> Missing) : RepairVerdict;
}

public static class RepairCheck
{
    /// Asks of the supplied budget rather than of the game.
    public static RepairVerdict Judge(Defense defense, MaterialBudget budget, Survey survey)
    {
        // Order decides which verdict wins: a queued defense reports AlreadyQueued or
        // QueuedForRemoval even when undamaged, and block reasons are only checked on damaged
        // defenses.
        if (defense.IsRepairQueued)
            return new RepairVerdict.AlreadyQueued();
        if (defense.IsRemovalQueued)
            return new RepairVerdict.QueuedForRemoval();
        if (!defense.IsDamaged)
            return new RepairVerdict.Undamaged();
        if (defense.RepairBlockedReason is { } reason)
            return new RepairVerdict.Blocked(reason);

        if (IsShortOfStaminaToStart(survey, out var staminaNeeded))
            return new RepairVerdict.Blocked(Texts.OutOfStamina.Say(survey.IsChinese, staminaNeeded));

        // Each shortfall entry pairs an item id with its missing count and becomes a Need with the
        // display name.
        var shortfall = budget.Missing(defense.Cost);
        if (shortfall.Count > 0)
            return new RepairVerdict.Short(shortfall
                .Select(entry => new Need(entry.Key, survey.MaterialName(entry.Key), entry.Value))
                .ToList());

        return new RepairVerdict.Allowed();
    }

    /// Short to start? Not when the queue appends behind the player's own actions:
    /// then the repair waits rather than being refused.
    private static bool IsShortOfStaminaToStart(Survey survey, out int needed)
    {
        // This is assigned before the early return, so the out value is set on every path, and it
        // is 0 when the survey has no stamina.
        needed = survey.Stamina?.NeededToStart ?? 0;
        if (survey.Stamina is not { } stamina || survey.QueueOnStart == QueueOnStart.AppendsBehindPlayerActions)
            return false;
        // With Have 3 and NeededToStart 5 this returns true, and Judge blocks with 5 as the
        // figure.
        return stamina.Have < stamina.NeededToStart;
    }
}
