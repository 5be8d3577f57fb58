/*
 * Checks the player-facing text OutcomeMessage builds from each DefenseOutcome and verdict. A
 * headline is chosen by which counts are zero, and each nonzero tally group adds one sentence. It
 * also covers the Chinese variant, the note added in Layout, and stripping markup and stray
 * punctuation from reasons the game supplies.
 */
using DefenseManager.Core;

namespace DefenseManager.Tests.Core;

public class OutcomeMessageTests
{
    /// <summary>
    /// Every need uses item id 0, since only names and counts reach the text.
    /// </summary>
    private static Shortfall Short(string name, params (int Missing, string Item)[] needs) =>
        new(name, [.. needs.Select(need => new Need(0, need.Item, need.Missing))]);

    private static DefenseOutcome Repaired(int queued, int already, int blocked = 0, string? reason = null,
        int beingRemoved = 0, int refused = 0, params Shortfall[] shortfalls) =>
        new DefenseOutcome.Repaired(new RepairTally(queued, already, shortfalls, blocked, reason, beingRemoved, refused));

    [Theory]
    [InlineData(0, 0, "Nothing repaired.")]
    [InlineData(0, 3, "Already repairing: 3 repairs still queued.")]
    [InlineData(1, 0, "Repairing 1 defense.")]
    [InlineData(2, 3, "Repairing 2 defenses, 3 more already queued.")]
    public void Repair_headline_depends_on_which_counts_are_zero(int queued, int already, string said) =>
        Assert.Equal(said, OutcomeMessage.Describe(Repaired(queued, already)));

    [Fact]
    public void Repair_tally_adds_one_sentence_per_nonzero_group_naming_three_shortfalls()
    {
        // Of the four shortfalls, the first three are spelled out and the fourth becomes "and 1
        // more". B's three needs are joined with commas and a final "and". The reason loses its
        // tags, its "!" and its trailing space.
        var outcome = Repaired(2, 0, blocked: 2, reason: "<color=#ff0000>Too far</color>! ", beingRemoved: 1, refused: 1,
            Short("A", (2, "Wood")), Short("B", (1, "Wood"), (3, "Stone"), (1, "Nail")), Short("C", (1, "Wood")), Short("D", (1, "Wood")));

        Assert.Equal("Repairing 2 defenses. 4 left for lack of materials: A needs 2 more Wood; "
            + "B needs 1 more Wood, 3 more Stone and 1 more Nail; C needs 1 more Wood; and 1 more. "
            + "2 can't be repaired right now: Too far. 1 queued for removal, so not repaired. "
            + "1 refused by the game's queue.", OutcomeMessage.Describe(outcome));
        // Zero counts add no sentence, in either language.
        Assert.Equal("正在修理 2 个防御设施。1 个已排队拆除，因此未修理。",
            OutcomeMessage.Describe(Repaired(2, 0, beingRemoved: 1), isChinese: true));
        // A reason that is only markup and a dot adds nothing after "right now".
        Assert.Equal("Nothing repaired. 1 can't be repaired right now.",
            OutcomeMessage.Describe(Repaired(0, 0, blocked: 1, reason: "<b>.</b>")));
    }

    [Fact]
    public void Clear_tally_reads_like_the_repair_tally()
    {
        Assert.Equal("Removing 1 broken defense, 2 more already queued. 1 queued for repair, so kept. 3 refused by the game's queue.",
            OutcomeMessage.Describe(new DefenseOutcome.Cleared(new ClearTally(1, 2, 1, 3))));
    }

    [Fact]
    public void Layout_note_is_added_only_when_work_is_left_queued()
    {
        const string note = " Work starts when you leave Layout.";
        // Already-queued repairs count as work left queued, and so does a single queued removal.
        // No work, a clear that only kept defenses, and an outcome with no message all get no
        // note.
        Assert.EndsWith(note, OutcomeMessage.Describe(Repaired(0, 2), isInLayout: true));
        Assert.EndsWith(note, OutcomeMessage.Describe(new DefenseOutcome.Queued(Job.Remove, "Gate"), isInLayout: true));
        Assert.Equal("Nothing repaired.", OutcomeMessage.Describe(Repaired(0, 0), isInLayout: true));
        Assert.DoesNotContain(note, OutcomeMessage.Describe(new DefenseOutcome.Cleared(new ClearTally(0, 0, 1, 0)), isInLayout: true));
        // NoGame has no message at all.
        Assert.Null(OutcomeMessage.Describe(new DefenseOutcome.NoGame(), isInLayout: true));
    }

    /// <summary>
    /// One job reads "the repair"; two read "the removals".
    /// </summary>
    [Theory]
    [InlineData(Job.Repair, 1, "Could not start the repair, see BepInEx/defense-manager.log.")]
    [InlineData(Job.Remove, 2, "Could not start the removals, see BepInEx/defense-manager.log.")]
    public void Start_failure_names_the_job_in_number(Job job, int count, string said) =>
        Assert.Equal(said, OutcomeMessage.Describe(new DefenseOutcome.StartFailed(job, count)));

    [Fact]
    public void Single_defense_lines_name_it_and_tell_a_bank_delivery()
    {
        // Only a bank delivery, true here, adds the second sentence.
        Assert.Equal("Installing Gate. Took it out of Package Bank, it is in the yard now.",
            OutcomeMessage.Describe(new DefenseOutcome.Installing("Gate", true)));
        Assert.Equal("The game would not queue the removal of Gate.",
            OutcomeMessage.Describe(new DefenseOutcome.NotQueued(Job.Remove, "Gate")));
        // The reason's own full stop is not doubled.
        Assert.Equal("Can't repair Gate: it is wet.", OutcomeMessage.Describe(
            new DefenseOutcome.RepairRefused("Gate", new RepairVerdict.Blocked("it is wet."))));
        // The markup and the trailing "!" are stripped before a full stop is added.
        Assert.Equal("Can't manage defenses right now: busy.", OutcomeMessage.Describe(new DefenseOutcome.NotReady("<i>busy</i>!")));
    }

    [Fact]
    public void WhyNot_explains_only_refusals()
    {
        // A queued repair is no refusal, so there is nothing to explain.
        Assert.Null(OutcomeMessage.WhyNot(new RepairVerdict.AlreadyQueued()));
        // A reason of only spaces and punctuation is replaced by a fallback.
        Assert.Equal("The game would not allow it", OutcomeMessage.WhyNot(new RepairVerdict.Blocked(" . ")));
        // Chinese needs put the count before the item name and are joined with 和.
        Assert.Equal("还差2 个木头和1 个石头", OutcomeMessage.WhyNot(
            new RepairVerdict.Short([new Need(1, "木头", 2), new Need(2, "石头", 1)]), isChinese: true));
        Assert.Equal("Repair queued: let it finish or cancel it first", OutcomeMessage.WhyNotRemove(new RemoveVerdict.QueuedForRepair()));
    }
}
