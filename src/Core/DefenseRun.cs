/*
 * Turns one player press into queued defense work through IDefenseGame: every public entry first
 * reads the game once through WithSurvey, which refuses the press when there is no game, the game
 * is not ready, a wave is locked or the character is away, and otherwise hands the fresh Survey to
 * the matching private worker. The batch workers (RepairAll, ClearBroken) filter the survey's
 * defenses, count those already spoken for, order the rest with WalkOrder, queue them one by one
 * with QueueAll and then start the queue once through Start. The single-defense workers judge one
 * defense and queue and start it through QueueOne. Install checks the square and the package, then
 * either uses a bag at hand or takes one out of the bank. Repairs share one RepairPlan per press,
 * whose material budget shrinks as each accepted repair reserves its cost.
 */
namespace DefenseManager.Core;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The defense half of a run, kept free of the game. It turns one press into the repairs,
/// removals and installs that press decided on, so any motor can drive it through
/// <see cref="IDefenseGame"/>.
///
/// Repairs are judged one by one against the materials left over by those before them, so
/// a repair can be refused for want of material only after an earlier one spends it. A
/// defense with a repair or removal already queued is counted rather than queued again.
/// Every press re-reads the game first, and every decision names why it ended.
/// </summary>
public static class DefenseRun
{
    /// <summary>
    /// Queues the repair of every damaged defense that has no repair or removal queued, in
    /// the order the character walks, while materials last, and then starts the queue. The
    /// tally names the repairs that were short of material or blocked.
    /// </summary>
    public static DefenseOutcome RepairAll(IDefenseGame game) =>
        WithSurvey(game, survey => RepairAll(game, survey, survey.Defenses));

    /// <summary>
    /// Queues work on the damaged defenses standing in one row of the yard, that row judged
    /// on its own.
    /// </summary>
    public static DefenseOutcome RepairRow(IDefenseGame game, int row)
    {
        // The Repair here is the local function below, which takes only a Survey, not the public
        // or private Repair overloads.
        return WithSurvey(game, Repair);

        // A defense whose yard or place cannot be found gives a null row, and null never equals
        // row, so it is left out rather than failing; with row 2, only defenses whose place
        // reports Row 2 are offered to the repair round.
        DefenseOutcome Repair(Survey survey) =>
            RepairAll(game, survey, survey.Defenses.Where(defense =>
                survey.Yard?.PlaceAt(defense.Position)?.Row == row));
    }

    /// <summary>
    /// Queues the removal of every broken defense the removal check allows, in the order the
    /// character walks, and then starts the queue. Broken defenses already queued for
    /// removal or for repair are counted in the tally.
    /// </summary>
    public static DefenseOutcome ClearBroken(IDefenseGame game) =>
        WithSurvey(game, survey => ClearBroken(game, survey));

    /// <summary>
    /// Queues the repair of one defense by its catalog id.
    /// </summary>
    public static DefenseOutcome Repair(IDefenseGame game, long defenseId) =>
        WithSurvey(game, survey => Repair(game, survey, defenseId));

    /// <summary>
    /// Queues the removal of one defense by its catalog id.
    /// </summary>
    public static DefenseOutcome Remove(IDefenseGame game, long defenseId) =>
        WithSurvey(game, survey => Remove(game, survey, defenseId));

    /// <summary>
    /// Installs one stored package into a named square after checking that square is open.
    /// When no bag of the package is at hand, one is taken out of the bank first.
    /// </summary>
    public static DefenseOutcome Install(IDefenseGame game, string square, int configId) =>
        WithSurvey(game, survey => Install(game, survey, square, configId));

    /// <summary>
    /// Whether a square is free of defense: owned by the character and not standing under
    /// any recorded defense.
    /// </summary>
    public static bool IsOpenSquare(Survey survey, YardSquare square) =>
        square.IsOwned && survey.Yard is { } yard &&
            !survey.Defenses.Any(defense => yard.SquareAt(defense.Position) == square);

    /// <summary>
    /// Each press reads the game exactly once, so every later decision in the press sees the same
    /// survey.
    /// </summary>
    private static DefenseOutcome WithSurvey(IDefenseGame game, Func<Survey, DefenseOutcome> press)
    {
        var read = game.Read();
        // The arms are tried in order, so a locked wave is reported even when the character is
        // also away from home.
        return read switch
        {
            DefenseRead.NoGame => new DefenseOutcome.NoGame(),
            DefenseRead.NotReady notReady => new DefenseOutcome.NotReady(notReady.Reason),
            DefenseRead.Ready { Survey.IsWaveLocked: true } => new DefenseOutcome.WaveLocked(),
            DefenseRead.Ready { Survey.IsHome: false } => new DefenseOutcome.AwayFromHome(),
            DefenseRead.Ready ready => press(ready.Survey),
            _ => throw new InvalidOperationException("unknown defense read " + read),
        };
    }

    private static DefenseOutcome RepairAll(
        IDefenseGame game,
        Survey survey,
        IEnumerable<Defense> defenses)
    {
        // Materialised once so the counts and the pending filter below all see the same list.
        var damaged = defenses.Where(defense => defense.IsDamaged).ToList();
        if (damaged.Count == 0)
        {
            return new DefenseOutcome.NothingToDo(Job.Repair);
        }

        var alreadyQueued = damaged.Count(defense => defense.IsRepairQueued);
        // A defense queued for both repair and removal is counted only as already queued, so it is
        // never tallied twice.
        var beingRemoved = damaged.Count(defense => defense.IsRemovalQueued && !defense.IsRepairQueued);

        var pending = damaged
            .Where(defense => !defense.IsRepairQueued && !defense.IsRemovalQueued);
        // One plan serves the whole round, so its budget carries what earlier repairs left to
        // later ones.
        var plan = new RepairPlan(survey);
        // Visit offers each pending defense to TryTake, and the round keeps only those TryTake
        // accepted.
        var round = WalkOrder.Visit(survey.Character, pending, plan.TryTake);
        if (round.Count == 0)
        {
            // Returns Repaired rather than NothingToDo so that shortfalls and blocked repairs
            // recorded by the plan still reach the player.
            return new DefenseOutcome.Repaired(plan.Tally(0, alreadyQueued, beingRemoved, 0));
        }

        // Checked only once there is work, so a press with nothing to queue never reports a busy
        // queue.
        if (survey.QueueOnStart == QueueOnStart.ReplacesPlayerActions)
        {
            return new DefenseOutcome.QueueBusy();
        }

        // Refused counts what the game would not queue, separately from what the plan turned down
        // for material or blocking.
        var (queued, refused) = QueueAll(game, Job.Repair, round);
        var tally = plan.Tally(queued, alreadyQueued, beingRemoved, refused);
        return Start(game, Job.Repair, queued, new DefenseOutcome.Repaired(tally));
    }

    private static DefenseOutcome ClearBroken(IDefenseGame game, Survey survey)
    {
        var broken = survey.Defenses.Where(defense => defense.IsBroken).ToList();
        if (broken.Count == 0)
        {
            return new DefenseOutcome.NothingToDo(Job.Remove);
        }

        // Each broken defense is judged once, and the same verdict feeds the counts and the round.
        var judged = broken.Select(defense => (defense, verdict: RemoveCheck.Judge(defense))).ToList();
        var alreadyQueued = judged.Count(judged => judged.verdict is RemoveVerdict.AlreadyQueued);
        var beingRepaired = judged.Count(judged => judged.verdict is RemoveVerdict.QueuedForRepair);

        var round = judged
            .Where(judged => judged.verdict is RemoveVerdict.Allowed)
            .Select(judged => judged.defense)
            .ToList();
        if (round.Count == 0)
        {
            // Nothing removable still returns Cleared, so defenses queued for removal or repair
            // are reported.
            return new DefenseOutcome.Cleared(new ClearTally(0, alreadyQueued, beingRepaired, 0));
        }

        if (survey.QueueOnStart == QueueOnStart.ReplacesPlayerActions)
        {
            return new DefenseOutcome.QueueBusy();
        }

        // Nothing is refused on the walk.
        var order = WalkOrder.Visit(survey.Character, round, _ => true);
        var (queued, refused) = QueueAll(game, Job.Remove, order);
        var tally = new ClearTally(queued, alreadyQueued, beingRepaired, refused);
        return Start(game, Job.Remove, queued, new DefenseOutcome.Cleared(tally));
    }

    private static DefenseOutcome Repair(IDefenseGame game, Survey survey, long defenseId)
    {
        var defense = survey.Defenses.FirstOrDefault(candidate => candidate.Id == defenseId);
        if (defense is null)
        {
            return new DefenseOutcome.Gone();
        }

        // A single repair gets a fresh budget from the survey alone, since no earlier repair in
        // this press spends from it.
        var verdict = RepairCheck.Judge(defense, MaterialBudget.Of(survey), survey);
        if (verdict is not RepairVerdict.Allowed)
        {
            return new DefenseOutcome.RepairRefused(defense.Name, verdict);
        }

        if (survey.QueueOnStart == QueueOnStart.ReplacesPlayerActions)
        {
            return new DefenseOutcome.QueueBusy();
        }

        // Queuing and starting happen together for a single defense; a failed queue never tries to
        // start.
        return QueueOne(game, Job.Repair, defense);
    }

    private static DefenseOutcome Remove(IDefenseGame game, Survey survey, long defenseId)
    {
        var defense = survey.Defenses.FirstOrDefault(candidate => candidate.Id == defenseId);
        if (defense is null)
        {
            return new DefenseOutcome.Gone();
        }

        var verdict = RemoveCheck.Judge(defense);
        if (verdict is not RemoveVerdict.Allowed)
        {
            return new DefenseOutcome.RemoveRefused(defense.Name, verdict);
        }

        if (survey.QueueOnStart == QueueOnStart.ReplacesPlayerActions)
        {
            return new DefenseOutcome.QueueBusy();
        }

        return QueueOne(game, Job.Remove, defense);
    }

    private static DefenseOutcome Install(
        IDefenseGame game,
        Survey survey,
        string squareName,
        int configId)
    {
        // A missing yard makes this null, which ends the press as SquareTaken together with a name
        // that matches no square.
        var square = survey.Yard?.Squares.FirstOrDefault(candidate => candidate.Name == squareName);
        if (square is null || !IsOpenSquare(survey, square))
        {
            return new DefenseOutcome.SquareTaken();
        }

        // A package holding nothing delivers nothing.
        var package = survey.Packages?.FirstOrDefault(candidate => candidate.ConfigId == configId);
        if (package is null || package.Count == 0)
        {
            return new DefenseOutcome.NoPackage();
        }

        // Checked after the square and the package, so those refusals are reported first even
        // while an install is running.
        if (survey.IsInstalling)
        {
            return new DefenseOutcome.InstallBusy();
        }

        if (package.YardBags.Count > 0)
        {
            // The first bag at hand is used; the false flag in both outcomes records that no bag
            // left the bank.
            var taken = game.TryInstall(package.YardBags[0], squareName);
            return taken
                ? new DefenseOutcome.Installing(package.Name, false)
                : new DefenseOutcome.NotInstalled(package.Name, false);
        }

        // No bag at hand: take one out of the bank, and deliver the bag that comes back.
        var bagId = game.TakeOutOfBank(configId);
        // Minus one from the bank means there was no free spot for the bag.
        if (bagId == -1)
        {
            return new DefenseOutcome.NoFreeSpot(package.Name);
        }
        // Zero means the bank gave back no bag; any other value is taken as the id of the bag just
        // taken out.
        if (bagId == 0)
        {
            return new DefenseOutcome.BankFailed(package.Name);
        }

        // The true flag in both outcomes records that the bag came out of the bank during this
        // press.
        var delivered = game.TryInstall(bagId, squareName);
        return delivered
            ? new DefenseOutcome.Installing(package.Name, true)
            : new DefenseOutcome.NotInstalled(package.Name, true);
    }

    /// <summary>
    /// Used only for single-defense presses, where a failure names the defense rather than a count.
    /// </summary>
    private static DefenseOutcome QueueOne(IDefenseGame game, Job job, Defense defense)
    {
        if (!game.TryQueue(job, defense.Id))
        {
            return new DefenseOutcome.NotQueued(job, defense.Name);
        }

        // One press names one action: where the game will not start the queue, the press
        // says so instead of passing for one that walked.
        return game.TryStart()
            ? new DefenseOutcome.Queued(job, defense.Name)
            : new DefenseOutcome.StartFailed(job, 1);
    }

    /// <summary>
    /// Queues one round in walk order, counting what was taken and what the game would not
    /// queue.
    /// </summary>
    private static (int Queued, int Refused) QueueAll(
        IDefenseGame game,
        Job job,
        IEnumerable<Defense> round)
    {
        // A refused defense does not stop the loop, so later defenses in walk order are still
        // offered.
        var queued = 0;
        var refused = 0;
        foreach (var defense in round)
        {
            if (game.TryQueue(job, defense.Id))
            {
                queued++;
            }
            else
            {
                refused++;
            }
        }

        return (queued, refused);
    }

    /// <summary>
    /// Starts the queue when there is something in it, and names the press's outcome: done
    /// when it started or nothing was queued, or <see cref="DefenseOutcome.StartFailed"/>
    /// when it will not start.
    /// </summary>
    private static DefenseOutcome Start(IDefenseGame game, Job job, int queued, DefenseOutcome done)
    {
        // With nothing queued, the game is never asked to start, and the outcome already carries
        // the refused and spoken-for counts.
        if (queued == 0)
        {
            return done;
        }

        return game.TryStart()
            ? done
            : new DefenseOutcome.StartFailed(job, queued);
    }

    /// <summary>
    /// One press's running account: the material the round spends as it walks, and the
    /// repairs that were short of material or blocked.
    /// </summary>
    private sealed class RepairPlan
    {
        /// <summary>
        /// Kept so every verdict in the round is judged against the same survey the budget came
        /// from.
        /// </summary>
        private readonly Survey _survey;
        /// <summary>
        /// Built once per plan, so every TryTake in the round draws on the same shrinking budget.
        /// </summary>
        private readonly MaterialBudget _budget;
        private readonly List<Shortfall> _short = new();
        /// <summary>
        /// Blocked repairs are counted only, while short ones are each kept with their name and
        /// missing amount.
        /// </summary>
        private int _blocked;
        /// <summary>
        /// Only the first blocked reason is kept; later ones are counted but not named.
        /// </summary>
        private string? _blockedReason;

        public RepairPlan(Survey survey)
        {
            _survey = survey;
            _budget = MaterialBudget.Of(survey);
        }

        /// <summary>
        /// Offers one damaged defense to the round and keeps, for the next, whatever was
        /// left over — the round spends it as it walks.
        /// </summary>
        public bool TryTake(Defense defense)
        {
            // The verdict sees the budget as left by every repair accepted earlier in this round.
            var verdict = RepairCheck.Judge(defense, _budget, _survey);
            switch (verdict)
            {
                case RepairVerdict.Allowed:
                    // Reserving here is what makes later verdicts see less: from ten material,
                    // accepting a repair costing six leaves the next repair to be judged against
                    // four.
                    _budget.Reserve(defense.Cost);
                    return true;
                case RepairVerdict.Short shorted:
                    _short.Add(new Shortfall(defense.Name, shorted.Missing));
                    return false;
                case RepairVerdict.Blocked blocked:
                    _blocked += 1;
                    _blockedReason ??= blocked.Reason;
                    return false;
                // These verdicts are filtered out by RepairAll before the walk and counted there,
                // so they are neither tallied nor queued here.
                case RepairVerdict.Undamaged:
                case RepairVerdict.AlreadyQueued:
                case RepairVerdict.QueuedForRemoval:
                    return false;
                default:
                    // An unrecognised verdict throws rather than silently dropping a defense from
                    // the round.
                    throw new InvalidOperationException("unknown repair verdict " + verdict);
            }
        }

        /// <summary>
        /// Merges the counts the caller gathered with the shortfalls and blocked repairs the plan
        /// recorded while walking.
        /// </summary>
        public RepairTally Tally(int queued, int alreadyQueued, int beingRemoved, int refused)
        {
            return new RepairTally(queued, alreadyQueued, _short, _blocked, _blockedReason,
                beingRemoved, refused);
        }
    }
}
