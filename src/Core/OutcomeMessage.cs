/*
 * Turns each game-action outcome and verdict into a short player-facing sentence in either
 * language. Describe sends the plain outcomes to LineFor and builds the queued, installing and
 * tally outcomes itself. A tally becomes a headline plus one optional sentence for each nonzero
 * group. The layout overload adds a note when work is left queued. WhyNot and WhyNotRemove explain
 * single verdicts, and Reason, Needs and JobNoun format the pieces. Each switch throws on an
 * unknown case, so a new outcome must be added to Describe, LeavesWorkQueued and LineFor together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DefenseManager.Core;

/// <summary>
/// What every interface says about one <see cref="DefenseOutcome"/>.
///
/// Each message is available in Chinese and in English.
/// </summary>
public static class OutcomeMessage
{
    // Name the first few, say how many in all.
    private const int NamedShortfalls = 3;

    /// <summary>
    /// The sentence for <paramref name="outcome"/>, or null when there is no
    /// game to speak of. An outcome this switch does not know is an error.
    /// </summary>
    public static string Describe(DefenseOutcome outcome, bool isChinese = false) =>
        outcome switch
        {
            DefenseOutcome.NoGame => null,

            DefenseOutcome.NotReady             or
            DefenseOutcome.WaveLocked           or
            DefenseOutcome.AwayFromHome         or
            DefenseOutcome.QueueBusy            or
            DefenseOutcome.NothingToDo          or
            DefenseOutcome.Gone                 or
            DefenseOutcome.RepairRefused        or
            DefenseOutcome.RemoveRefused        or
            DefenseOutcome.NotQueued            or
            DefenseOutcome.StartFailed          or
            DefenseOutcome.SquareTaken          or
            DefenseOutcome.NoPackage            or
            DefenseOutcome.InstallBusy          or
            DefenseOutcome.NoFreeSpot           or
            DefenseOutcome.BankFailed           or
            DefenseOutcome.NotInstalled
                => LineFor(outcome, isChinese),

            DefenseOutcome.Queued { Job: Job.Repair } q =>
                Texts.QueuedRepair.Say(isChinese, q.Name),
            DefenseOutcome.Queued { Job: Job.Remove } q =>
                Texts.QueuedRemoval.Say(isChinese, q.Name),

            DefenseOutcome.Installing i =>
                FromBank(Texts.Installing.Say(isChinese, i.Name), i.FromBank, isChinese),

            DefenseOutcome.Repaired r   => Describe(r.Tally, isChinese),
            DefenseOutcome.Cleared  c   => Describe(c.Tally, isChinese),

            _ => throw new InvalidOperationException($"unknown defense outcome {outcome}")
        };

    /// <summary>
    /// Whether <paramref name="outcome"/> left work queued.
    /// </summary>
    private static bool LeavesWorkQueued(DefenseOutcome outcome) =>
        outcome switch
        {
            DefenseOutcome.Queued         => true,
            DefenseOutcome.Repaired r     => r.Tally.Queued + r.Tally.AlreadyQueued > 0,
            DefenseOutcome.Installing     => true,
            DefenseOutcome.Cleared c      => c.Tally.Queued + c.Tally.AlreadyQueued > 0,
            DefenseOutcome.NoGame         or
            DefenseOutcome.NotReady       or
            DefenseOutcome.WaveLocked     or
            DefenseOutcome.AwayFromHome   or
            DefenseOutcome.QueueBusy      or
            DefenseOutcome.NothingToDo    or
            DefenseOutcome.Gone           or
            DefenseOutcome.RepairRefused  or
            DefenseOutcome.RemoveRefused  or
            DefenseOutcome.NotQueued      or
            DefenseOutcome.StartFailed    or
            DefenseOutcome.SquareTaken    or
            DefenseOutcome.NoPackage      or
            DefenseOutcome.InstallBusy    or
            DefenseOutcome.NoFreeSpot     or
            DefenseOutcome.BankFailed     or
            DefenseOutcome.NotInstalled
                => false,
            _ => throw new InvalidOperationException($"unknown defense outcome {outcome}")
        };

    /// <inheritdoc cref="Describe(DefenseOutcome, bool)"/>
    public static string Describe(DefenseOutcome outcome, bool isInLayout, bool isChinese = false)
    {
        // The base overload returns null only for NoGame, and that null is passed back unchanged
        // so no layout note is ever added to nothing.
        var said = Describe(outcome, isChinese);
        // The note is added only when LeavesWorkQueued holds. A Repaired tally with Queued 0 and
        // AlreadyQueued 2 still gets it, while 0 and 0 does not.
        return isInLayout && said != null && LeavesWorkQueued(outcome)
            ? Texts.Sentences(isChinese, said, Texts.InLayout.Pick(isChinese))
            : said;
    }

    /// <summary>
    /// Why a defense could not be repaired.
    ///
    /// Null for <see cref="RepairVerdict.Allowed"/>, <see cref="RepairVerdict.Undamaged"/>,
    /// <see cref="RepairVerdict.AlreadyQueued"/> and <see cref="RepairVerdict.QueuedForRemoval"/>.
    /// </summary>
    public static string WhyNot(RepairVerdict verdict, bool isChinese = false) =>
        verdict switch
        {
            RepairVerdict.Allowed
                or RepairVerdict.Undamaged
                or RepairVerdict.AlreadyQueued
                or RepairVerdict.QueuedForRemoval
                => null,
            RepairVerdict.Blocked b =>
                Reason(b.Reason) is { Length: > 0 } why ? why : Texts.NotAllowed.Pick(isChinese),
            RepairVerdict.Short s =>
                Texts.Needs.Say(isChinese, Needs(s.Missing, isChinese)),
            _ => throw new InvalidOperationException($"unknown repair verdict {verdict}")
        };

    /// <summary>
    /// Why a defense could not be cleared. Only <see cref="RemoveVerdict.QueuedForRepair"/>
    /// is refused.
    ///
    /// Null when it was allowed.
    /// </summary>
    public static string WhyNotRemove(RemoveVerdict verdict, bool isChinese = false) =>
        verdict switch
        {
            RemoveVerdict.Allowed
                or RemoveVerdict.AlreadyQueued
                => null,
            RemoveVerdict.QueuedForRepair =>
                Texts.RepairQueuedFirst.Pick(isChinese),
            _ => throw new InvalidOperationException($"unknown remove verdict {verdict}")
        };

    /// <summary>
    /// Handles exactly the plain outcomes that Describe forwards here, so an outcome added to that
    /// list also needs a case here. NotQueued always uses the singular job noun, while StartFailed
    /// picks singular or plural from its count.
    /// </summary>
    private static string LineFor(DefenseOutcome outcome, bool isChinese) =>
        outcome switch
        {
            DefenseOutcome.NotReady r   => Texts.NotReady.Say(isChinese, Reason(r.Reason)),
            DefenseOutcome.WaveLocked      => Texts.WaveLocked.Pick(isChinese),
            DefenseOutcome.AwayFromHome    => Texts.AwayFromHome.Pick(isChinese),
            DefenseOutcome.QueueBusy       => Texts.QueueBusy.Pick(isChinese),
            DefenseOutcome.NothingToDo { Job: Job.Repair } => Texts.AllRepaired.Pick(isChinese),
            DefenseOutcome.NothingToDo { Job: Job.Remove } => Texts.NoneBroken.Pick(isChinese),
            DefenseOutcome.Gone            => Texts.Gone.Pick(isChinese),
            DefenseOutcome.RepairRefused d => RepairRefusedMessage(d.Name, d.Verdict, isChinese),
            DefenseOutcome.RemoveRefused d => RemoveRefusedMessage(d.Name, d.Verdict, isChinese),
            DefenseOutcome.NotQueued n     => Texts.NotQueued.Say(isChinese,
                JobNoun(n.Job, 1, isChinese), n.Name),
            DefenseOutcome.StartFailed s   => Texts.StartFailed.Say(isChinese,
                JobNoun(s.Job, s.Count, isChinese)),
            DefenseOutcome.SquareTaken     => Texts.SquareTaken.Pick(isChinese),
            DefenseOutcome.NoPackage       => Texts.NoPackage.Pick(isChinese),
            DefenseOutcome.InstallBusy     => Texts.InstallBusy.Pick(isChinese),
            DefenseOutcome.NoFreeSpot nf   => Texts.NoFreeSpot.Say(isChinese, nf.Name),
            DefenseOutcome.BankFailed b    => Texts.BankFailed.Say(isChinese, b.Name),
            DefenseOutcome.NotInstalled n  => FromBank(
                Texts.NotInstalled.Say(isChinese, n.Name), n.FromBank, isChinese),
            _ => throw new InvalidOperationException($"unknown defense outcome {outcome}")
        };

    // ---------------------------------------------------------------- tallies

    private static string FromBank(string message, bool isFromBank, bool isChinese) =>
        isFromBank
            ? Texts.Sentences(isChinese, message, Texts.TakenOutOfBank.Pick(isChinese))
            : message;

    /// <summary>
    /// Builds a repair summary. The headline always comes first, then up to four optional sentences
    /// in a fixed order, each added only when its count is above zero.
    /// </summary>
    private static string Describe(RepairTally tally, bool isChinese)
    {
        var parts = new List<string>
        {
            RepairHeadline(tally.Queued, tally.AlreadyQueued, isChinese)
        };
        // Only shortfalls carry per-defense detail. The other groups are reported as bare counts.
        if (tally.Short.Count > 0) parts.Add(ShortfallLine(tally.Short, isChinese));
        // All blocked defenses share the single BlockedReason in one sentence.
        if (tally.Blocked > 0)     parts.Add(BlockedLine(tally.Blocked, tally.BlockedReason, isChinese));
        if (tally.BeingRemoved > 0)
            parts.Add(Texts.BeingRemoved.Say(isChinese, tally.BeingRemoved));
        if (tally.Refused > 0)
            parts.Add(Texts.RefusedByQueue.Say(isChinese, tally.Refused));
        // A tally that is zero everywhere yields the NothingRepaired headline alone.
        return Texts.Sentences(isChinese, parts);
    }

    /// <summary>
    /// Has the same shape as the repair summary, but a clear has only two optional groups and no
    /// shortfalls or reasons.
    /// </summary>
    private static string Describe(ClearTally tally, bool isChinese)
    {
        var parts = new List<string>
        {
            ClearHeadline(tally.Queued, tally.AlreadyQueued, isChinese)
        };
        if (tally.BeingRepaired > 0)
            parts.Add(Texts.BeingRepaired.Say(isChinese, tally.BeingRepaired));
        if (tally.Refused > 0)
            parts.Add(Texts.RefusedByQueue.Say(isChinese, tally.Refused));
        return Texts.Sentences(isChinese, parts);
    }

    /// <summary>
    /// Picks the headline by which counts are zero. Queued 2 with alreadyQueued 3 matches neither
    /// zero pattern and gives RepairingMore with both numbers. 0 with 3 gives AlreadyRepairing with
    /// 3 alone.
    /// </summary>
    private static string RepairHeadline(int queued, int alreadyQueued, bool isChinese) =>
        (queued, alreadyQueued) switch
        {
            (0, 0) => Texts.NothingRepaired.Pick(isChinese),
            (0, _) => Texts.AlreadyRepairing.Say(isChinese, alreadyQueued),
            (_, 0) => Texts.Repairing.Say(isChinese, queued),
            _      => Texts.RepairingMore.Say(isChinese, queued, alreadyQueued)
        };

    /// <summary>
    /// Mirrors RepairHeadline case for case, using the clear wording.
    /// </summary>
    private static string ClearHeadline(int queued, int alreadyQueued, bool isChinese) =>
        (queued, alreadyQueued) switch
        {
            (0, 0) => Texts.NothingCleared.Pick(isChinese),
            (0, _) => Texts.AlreadyClearing.Say(isChinese, alreadyQueued),
            (_, 0) => Texts.Removing.Say(isChinese, queued),
            _      => Texts.RemovingMore.Say(isChinese, queued, alreadyQueued)
        };

    /// <summary>
    /// Names at most NamedShortfalls defenses, each with what it lacks, and counts the rest.
    /// </summary>
    private static string ShortfallLine(IReadOnlyList<Shortfall> shortfalls,
        bool isChinese)
    {
        // Take keeps the first items in list order, so the caller's order decides which defenses
        // are named.
        var named = shortfalls.Take(NamedShortfalls)
            .Select(shortfall => Texts.ShortfallNamed.Say(isChinese,
                shortfall.Name, Needs(shortfall.Missing, isChinese)))
            .ToList();
        // With 5 shortfalls, more is 2 and an AndMore sentence is appended. With 2, more is -1 and
        // nothing is added.
        var more = shortfalls.Count - NamedShortfalls;
        if (more > 0) named.Add(Texts.AndMore.Say(isChinese, more));

        // The count given is the full list length, not the number named. In Chinese the named
        // items are separated by a full-width semicolon.
        return Texts.ShortOfMaterials.Say(isChinese,
            shortfalls.Count, string.Join(isChinese ? "；" : "; ", named));
    }

    private static string BlockedLine(int count, string reason, bool isChinese)
    {
        // A null reason, or one left empty once Reason strips tags and punctuation, falls back to
        // the count-only sentence.
        var why = reason == null ? "" : Reason(reason);
        return why.Length > 0
            ? Texts.CantRepairCountWhy.Say(isChinese, count, why)
            : Texts.CantRepairCount.Say(isChinese, count);
    }

    // ---------------------------------------------------------------- one defense

    private static string RepairRefusedMessage(string name, RepairVerdict verdict, bool isChinese) =>
        verdict switch
        {
            RepairVerdict.AlreadyQueued    => Texts.AlreadyQueuedRepair.Say(isChinese, name),
            RepairVerdict.QueuedForRemoval => Texts.QueuedForRemoval.Say(isChinese, name),
            RepairVerdict.Undamaged        => Texts.NeedsNoRepair.Say(isChinese, name),
            RepairVerdict.Blocked b        => Reason(b.Reason) is { Length: > 0 } why
                ? Texts.CantRepairWhy.Say(isChinese, name, why)
                : Texts.CantRepair.Say(isChinese, name),
            RepairVerdict.Short s          => Texts.CantRepairShort.Say(isChinese,
                name, Needs(s.Missing, isChinese)),
            RepairVerdict.Allowed          => throw new InvalidOperationException(
                "an allowed repair was reported as refused"),
            _ => throw new InvalidOperationException($"unknown repair verdict {verdict}")
        };

    /// <summary>
    /// Only AlreadyQueued and QueuedForRepair produce a sentence. An Allowed verdict reported as
    /// refused throws.
    /// </summary>
    private static string RemoveRefusedMessage(string name, RemoveVerdict verdict, bool isChinese) =>
        verdict switch
        {
            RemoveVerdict.AlreadyQueued    => Texts.AlreadyQueuedRemoval.Say(isChinese, name),
            RemoveVerdict.QueuedForRepair  => Texts.QueuedForRepair.Say(isChinese, name),
            RemoveVerdict.Allowed          => throw new InvalidOperationException(
                "an allowed removal was reported as refused"),
            _ => throw new InvalidOperationException($"unknown remove verdict {verdict}")
        };

    // ---------------------------------------------------------------- words

    private static string Needs(IReadOnlyList<Need> missing, bool isChinese)
    {
        // Each need becomes one phrase built from its missing amount and item name, kept in the
        // given order.
        var needed = missing.Select(need =>
            Texts.NeedItem.Say(isChinese, need.Missing, need.ItemName)).ToList();

        // Write the strings once; the one function says them in either language.
        var comma = isChinese ? "、" : ", ";
        var joiner = isChinese ? "和" : " and ";

        // Joins all but the last phrase with commas and adds the last with the joiner. Needs a, b,
        // c give "a, b and c" in English and "a、b和c" in Chinese. One need is returned as it is,
        // and an empty list gives an empty string.
        return needed.Count > 1
            ? string.Join(comma, needed.Take(needed.Count - 1))
              + joiner + needed[^1]
            : string.Concat(needed);
    }

    /// <summary>
    /// These characters are trimmed from the end of a reason. TrimEnd removes any run of them, so
    /// "Too far!  " and "Too far. ." both become "Too far".
    /// </summary>
    private static readonly char[] ClosingPunctuation = new[] {
        '.', '!', '?',
        '。', '！', '？',
        ' ', '\t', '\r', '\n'
    };
    /// <summary>
    /// Rich-text markup: an opening or closing tag such as <c>&lt;size&gt;</c>
    /// or <c>&lt;/size&gt;</c>, or a <c>&lt;#hex&gt;</c> colour.
    /// </summary>
    private static readonly Regex RichTextTag = new(
        @"</?[A-Za-z][^<>]*>|<#[0-9A-Fa-f]{3,8}>", RegexOptions.CultureInvariant);

    /// <summary>
    /// The reason without its rich-text tags, surrounding whitespace and
    /// closing punctuation.
    /// </summary>
    private static string Reason(string reason) =>
        RichTextTag.Replace(reason, "").Trim().TrimEnd(ClosingPunctuation);

    /// <summary>
    /// What a job is called, singular or plural.
    /// </summary>
    private static string JobNoun(Job job, int count, bool isChinese) =>
        job switch
        {
            Job.Repair => (count == 1 ? Texts.RepairJob : Texts.RepairJobs).Pick(isChinese),
            Job.Remove => (count == 1 ? Texts.RemovalJob : Texts.RemovalJobs).Pick(isChinese),
            _ => throw new ArgumentOutOfRangeException(nameof(job), job, "unknown job")
        };
}
