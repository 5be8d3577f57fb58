/*
 * Drives DefenseRun's whole-base and single-defense actions against FakeDefenseGame, which records
 * what was queued, how often work was started and which bags were installed. Each test reads one
 * survey, runs an action, and checks both the returned DefenseOutcome and those records. Refusals
 * come before any work. Repairs share one material budget and are walked nearest first, each
 * verdict lands in a tally, and one start covers the whole batch. Install checks the square, the
 * package and the install state, then uses a yard bag before the bank.
 */
using DefenseManager.Core;
using static DefenseManager.Tests.Core.Make;

namespace DefenseManager.Tests.Core;

public class DefenseRunTests
{
    /// <summary>
    /// A home base with 10 wood and one damaged defense costing 1 wood, so its repair is allowed.
    /// </summary>
    private static readonly Survey Home = Survey(10, Defense(1, wood: 1));

    [Fact]
    public void Press_is_refused_in_order_no_game_not_ready_wave_away()
    {
        // Each case fails an earlier check than the next one. An unreadable game comes first, then
        // a read that is not ready. A locked wave wins even while away from home, and being away
        // from home comes last.
        Assert.IsType<DefenseOutcome.NoGame>(DefenseRun.RepairAll(new FakeDefenseGame(new DefenseRead.NoGame())));
        Assert.Equal(new DefenseOutcome.NotReady("busy"),
            DefenseRun.RepairAll(new FakeDefenseGame(new DefenseRead.NotReady("busy"))));
        Assert.IsType<DefenseOutcome.WaveLocked>(DefenseRun.Remove(new FakeDefenseGame(Home with { IsWaveLocked = true, IsHome = false }), 1));
        Assert.IsType<DefenseOutcome.AwayFromHome>(DefenseRun.Install(new FakeDefenseGame(Home with { IsHome = false }), "A1", 5));
    }

    [Fact]
    public void RepairAll_walks_nearest_first_on_one_shrinking_budget()
    {
        // Listed far to near. Nearest (3) spends 6 of 10; 2 then lacks 2; 1 still fits in the 4 left.
        var game = new FakeDefenseGame(Survey(10,
            Defense(1, x: 3, wood: 4), Defense(2, x: 2, wood: 6), Defense(3, x: 1, wood: 6)));

        // Both the queue and the start succeed in the fake, so the whole batch ends as Repaired.
        var tally = Assert.IsType<DefenseOutcome.Repaired>(DefenseRun.RepairAll(game)).Tally;

        // D2 is skipped, not retried later. Only accepted repairs are queued, and all of them
        // start through a single TryStart call.
        Assert.Equal([(Job.Repair, 3L), (Job.Repair, 1L)], game.Queued);
        Assert.Equal(1, game.Starts);
        Assert.Equal(2, tally.Queued);
        var shortfall = Assert.Single(tally.Short);
        Assert.Equal("D2", shortfall.Name);
        Assert.Equal([new Need(Wood, "Wood", 2)], shortfall.Missing);
    }

    [Fact]
    public void RepairAll_counts_work_already_queued_and_reports_no_busy_queue_without_work()
    {
        // The queued repair's cost is spent already, so the only free defense is short.
        var survey = Survey(10,
            Defense(1, wood: 8, repairQueued: true),
            Defense(2, repairQueued: true, removeQueued: true),
            Defense(3, removeQueued: true),
            Defense(4, wood: 4),
            Defense(5, current: 100)) with { QueueOnStart = QueueOnStart.ReplacesPlayerActions };
        // D4 needs 4 wood but only 2 are left. D2 counts as already queued, D3 as being removed
        // and D5 is undamaged, so nothing new is queued.
        var game = new FakeDefenseGame(survey);

        var tally = Assert.IsType<DefenseOutcome.Repaired>(DefenseRun.RepairAll(game)).Tally;

        Assert.Equal((0, 2, 1, 1), (tally.Queued, tally.AlreadyQueued, tally.BeingRemoved, tally.Short.Count));
        // With no new work, ReplacesPlayerActions does not turn the result into QueueBusy, and
        // nothing is started.
        Assert.Equal(0, game.Starts);
    }

    [Fact]
    public void RepairAll_with_work_is_busy_or_fails_when_the_game_will_not_start_it()
    {
        // With ReplacesPlayerActions and a repair that would be queued, the run returns QueueBusy
        // before queuing anything.
        var busy = new FakeDefenseGame(Home with { QueueOnStart = QueueOnStart.ReplacesPlayerActions });
        Assert.IsType<DefenseOutcome.QueueBusy>(DefenseRun.RepairAll(busy));
        Assert.Empty(busy.Queued);
        // Both free repairs are queued before the start fails, and the failure carries that count
        // of 2.
        var game = new FakeDefenseGame(Survey(10, Defense(1), Defense(2))) { StartWorks = false };
        Assert.Equal(new DefenseOutcome.StartFailed(Job.Repair, 2), DefenseRun.RepairAll(game));
    }

    [Fact]
    public void RepairAll_tallies_blocked_repairs_with_the_first_reason_and_queue_refusals()
    {
        var game = new FakeDefenseGame(Survey(10,
            Defense(1, x: 1, blocked: "too far"), Defense(2, x: 2, blocked: "wet"),
            Defense(3, x: 3), Defense(4, x: 4)));
        // D3 is refused by the game's queue while D4, further on, is still queued.
        game.RefuseQueue.Add(3);

        var tally = Assert.IsType<DefenseOutcome.Repaired>(DefenseRun.RepairAll(game)).Tally;

        // Both blocked defenses are counted, but only the reason met first in walk order, D1's at
        // x 1, is kept.
        Assert.Equal((1, 2, "too far", 1), (tally.Queued, tally.Blocked, tally.BlockedReason, tally.Refused));
    }

    [Fact]
    public void RepairRow_offers_only_defenses_on_that_row()
    {
        // D1 sits on square A in row 1, D2 on square B in row 2, and D3 on no square at all, so
        // asking for row 2 queues D2 alone.
        var game = new FakeDefenseGame(Survey(10, Defense(1, z: 0), Defense(2, z: 2), Defense(3, x: 9, z: 9))
            with { Yard = Yard(Square("A", 1, 0, 0), Square("B", 2, 0, 2)) });

        DefenseRun.RepairRow(game, 2);

        Assert.Equal([(Job.Repair, 2L)], game.Queued);
    }

    [Fact]
    public void ClearBroken_removes_allowed_broken_in_walk_order_and_counts_spoken_for()
    {
        // D5 is not broken and is left alone. D3's queued removal counts as already queued, and
        // D4's queued repair keeps it.
        var game = new FakeDefenseGame(Survey(0,
            Defense(1, x: 5, broken: true), Defense(2, x: 1, broken: true),
            Defense(3, broken: true, removeQueued: true), Defense(4, broken: true, repairQueued: true),
            Defense(5)));

        var outcome = DefenseRun.ClearBroken(game);

        Assert.Equal(new DefenseOutcome.Cleared(new ClearTally(2, 1, 1, 0)), outcome);
        // D2 at x 1 comes before D1 at x 5, following the walk order from the origin.
        Assert.Equal([(Job.Remove, 2L), (Job.Remove, 1L)], game.Queued);
    }

    [Fact]
    public void Repair_of_one_defense_names_why_it_ended()
    {
        // Id 99 is not in the survey.
        Assert.IsType<DefenseOutcome.Gone>(DefenseRun.Repair(new FakeDefenseGame(Home), 99));

        // With no wood the 3-wood cost is short, and the refusal names the defense.
        var refused = DefenseRun.Repair(new FakeDefenseGame(Survey(0, Defense(1, wood: 3))), 1);
        Assert.Equal("D1", Assert.IsType<DefenseOutcome.RepairRefused>(refused).Name);

        var busy = new FakeDefenseGame(Home with { QueueOnStart = QueueOnStart.ReplacesPlayerActions });
        Assert.IsType<DefenseOutcome.QueueBusy>(DefenseRun.Repair(busy, 1));

        var notQueued = new FakeDefenseGame(Home);
        notQueued.RefuseQueue.Add(1);
        // A refused queue ends the action without calling TryStart.
        Assert.Equal(new DefenseOutcome.NotQueued(Job.Repair, "D1"), DefenseRun.Repair(notQueued, 1));
        Assert.Equal(0, notQueued.Starts);

        var noStart = new FakeDefenseGame(Home) { StartWorks = false };
        // Here the queue accepts the repair, but the start fails for that one job.
        Assert.Equal(new DefenseOutcome.StartFailed(Job.Repair, 1), DefenseRun.Repair(noStart, 1));

        Assert.Equal(new DefenseOutcome.Queued(Job.Repair, "D1"), DefenseRun.Repair(new FakeDefenseGame(Home), 1));
    }

    [Fact]
    public void Remove_of_one_defense_is_refused_while_a_repair_is_queued()
    {
        var game = new FakeDefenseGame(Survey(0, Defense(1, repairQueued: true), Defense(2)));
        Assert.Equal(new DefenseOutcome.RemoveRefused("D1", new RemoveVerdict.QueuedForRepair()), DefenseRun.Remove(game, 1));
        Assert.Equal(new DefenseOutcome.Queued(Job.Remove, "D2"), DefenseRun.Remove(game, 2));
    }

    /// <summary>
    /// Squares A1 and A2 lie on row 1 at x 0 and 2, while B1 on row 2 is not owned. The survey
    /// carries only the one package.
    /// </summary>
    private static Survey Yarded(DefensePackage package, params Defense[] defenses) =>
        Survey(0, defenses) with
        {
            Yard = Yard(Square("A1", 1, 0, 0), Square("A2", 1, 2, 0), Square("B1", 2, 0, 2, owned: false)),
            Packages = [package],
        };

    /// <summary>
    /// The first argument, 5, is the id Install is called with. The bags are yard bag ids, and
    /// banked counts what is in the bank.
    /// </summary>
    private static DefensePackage Package(int banked, params long[] bags) => new(5, "Spikes", "s.png", bags, banked);

    [Fact]
    public void Install_uses_a_yard_bag_before_the_bank()
    {
        // Bag 55, the first of the two yard bags, goes to A2, and false in Installing marks that
        // the bank was not used.
        var game = new FakeDefenseGame(Yarded(Package(3, 55, 56)));
        Assert.Equal(new DefenseOutcome.Installing("Spikes", false), DefenseRun.Install(game, "A2", 5));
        Assert.Equal([(55L, "A2")], game.Installs);
    }

    /// <summary>
    /// The bank's answer decides the outcome. A positive bag id is installed, with true marking a
    /// bank delivery. -1 gives NoFreeSpot and 0 gives BankFailed, and neither reaches TryInstall.
    /// </summary>
    public static TheoryData<long, bool, DefenseOutcome> BankCases => new()
    {
        { 77, true, new DefenseOutcome.Installing("Spikes", true) },
        { 77, false, new DefenseOutcome.NotInstalled("Spikes", true) },
        { -1, true, new DefenseOutcome.NoFreeSpot("Spikes") },
        { 0, true, new DefenseOutcome.BankFailed("Spikes") },
    };

    [Theory]
    [MemberData(nameof(BankCases))]
    public void Install_without_a_bag_takes_one_out_of_the_bank(long bag, bool installs, DefenseOutcome expected)
    {
        var game = new FakeDefenseGame(Yarded(Package(1))) { BankGives = bag, InstallWorks = installs };

        Assert.Equal(expected, DefenseRun.Install(game, "A2", 5));
        // An attempt is recorded even when TryInstall fails, so only the cases with a positive bag
        // show one.
        Assert.Equal(bag > 0 ? new[] { (bag, "A2") } : [], game.Installs);
    }

    [Fact]
    public void Install_refuses_a_taken_or_unowned_square_then_a_missing_package_then_a_busy_install()
    {
        // D1 at x 2.3 is within half a spot of A2, so A2 is taken; IsInstalling marks an install
        // already under way.
        var game = new FakeDefenseGame(Yarded(Package(0, 55), Defense(1, x: 2.3)) with { IsInstalling = true });
        // Square checks come first: a taken square, an unowned one and an unknown name all give
        // SquareTaken.
        Assert.IsType<DefenseOutcome.SquareTaken>(DefenseRun.Install(game, "A2", 5));
        Assert.IsType<DefenseOutcome.SquareTaken>(DefenseRun.Install(game, "B1", 5));
        Assert.IsType<DefenseOutcome.SquareTaken>(DefenseRun.Install(game, "Z9", 5));
        // The package is checked next. Id 6 has none, and a package with no yard bag and nothing
        // banked counts as missing.
        Assert.IsType<DefenseOutcome.NoPackage>(DefenseRun.Install(game, "A1", 6));
        Assert.IsType<DefenseOutcome.NoPackage>(DefenseRun.Install(new FakeDefenseGame(Yarded(Package(0))), "A1", 5));
        // Only with a free owned square and a package does the busy install stop it, so no attempt
        // ever reached TryInstall.
        Assert.IsType<DefenseOutcome.InstallBusy>(DefenseRun.Install(game, "A1", 5));
        Assert.Empty(game.Installs);
    }
}
