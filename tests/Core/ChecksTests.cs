/*
 * Checks the decision rules the defense actions rely on, using records built by the Make helpers
 * and no game. It covers the precedence of RepairCheck and RemoveCheck verdicts and MaterialBudget
 * arithmetic clamped at zero. It also covers WalkOrder's nearest-first route and how Yard maps
 * world positions to columns, rows and squares.
 */
using DefenseManager.Core;
using static DefenseManager.Tests.Core.Make;

namespace DefenseManager.Tests.Core;

public class RepairCheckTests
{
    /// <summary>
    /// Defaults to a home survey holding 10 wood and only this defense. The budget comes from that
    /// same survey, so any cost above 10 wood comes back short.
    /// </summary>
    private static RepairVerdict Judge(Defense defense, Survey? survey = null)
    {
        survey ??= Survey(10, defense);
        return RepairCheck.Judge(defense, MaterialBudget.Of(survey), survey);
    }

    [Fact]
    public void Verdicts_go_queued_then_removal_then_undamaged_then_blocked_then_short()
    {
        // Each line removes the condition that won on the line above. A queued repair beats a
        // queued removal, even on an undamaged defense. A queued removal beats being undamaged,
        // undamaged beats a block reason, and a block beats a 50-wood cost against 10 on hand. A
        // 10-wood cost spends the budget exactly and is allowed.
        Assert.IsType<RepairVerdict.AlreadyQueued>(Judge(Defense(1, current: 100, repairQueued: true, removeQueued: true)));
        Assert.IsType<RepairVerdict.QueuedForRemoval>(Judge(Defense(1, current: 100, removeQueued: true)));
        Assert.IsType<RepairVerdict.Undamaged>(Judge(Defense(1, current: 100, blocked: "no")));
        Assert.Equal(new RepairVerdict.Blocked("no"), Judge(Defense(1, wood: 50, blocked: "no")));
        Assert.IsType<RepairVerdict.Allowed>(Judge(Defense(1, wood: 10)));
    }

    [Fact]
    public void Short_names_each_missing_item_with_a_fallback_name()
    {
        var defense = Defense(1) with { Cost = new Dictionary<int, int> { [9] = 2, [Wood] = 12, [Stone] = 0 } };

        // The cost lists item 9 first, but the expected list puts Wood first. The zero Stone cost
        // is left out. Item 9 has no material entry in the survey, so it gets the fallback name
        // "Item 9".
        var verdict = Assert.IsType<RepairVerdict.Short>(Judge(defense));

        // 12 wood against 10 on hand leaves 2 missing; none of item 9 is held, so all 2 are
        // missing.
        Assert.Equal([new Need(Wood, "Wood", 2), new Need(9, "Item 9", 2)], verdict.Missing);
    }

    [Theory]
    [InlineData(QueueOnStart.ReplacesPlayerActions, 3f, true)]
    [InlineData(QueueOnStart.StartsAtOnce, 5f, false)]
    [InlineData(QueueOnStart.AppendsBehindPlayerActions, 3f, false)]
    public void Too_little_stamina_blocks_unless_the_work_waits_behind_the_player(QueueOnStart queue, float have, bool blocked)
    {
        // The 20-wood cost exceeds the 10 on hand, so any verdict other than Blocked is Short. A
        // Blocked verdict therefore shows that the stamina check ran before the material check.
        var defense = Defense(1, wood: 20);
        var survey = Survey(10, defense) with { Stamina = new RepairStamina(have, 5), QueueOnStart = queue };

        var verdict = Judge(defense, survey);

        // Only ReplacesPlayerActions with 3 stamina against 5 needed is blocked.
        // AppendsBehindPlayerActions with the same 3 falls through to the material check.
        if (blocked) Assert.Equal(new RepairVerdict.Blocked(Texts.OutOfStamina.Say(false, 5)), verdict);
        else Assert.IsType<RepairVerdict.Short>(verdict);
    }
}

public class RemoveCheckTests
{
    [Fact]
    public void A_queued_removal_wins_over_a_queued_repair()
    {
        Assert.IsType<RemoveVerdict.AlreadyQueued>(RemoveCheck.Judge(Defense(1, repairQueued: true, removeQueued: true)));
        Assert.IsType<RemoveVerdict.QueuedForRepair>(RemoveCheck.Judge(Defense(1, repairQueued: true)));
        // A broken defense with nothing queued may be removed.
        Assert.IsType<RemoveVerdict.Allowed>(RemoveCheck.Judge(Defense(1, broken: true)));
    }
}

public class MaterialBudgetTests
{
    [Fact]
    public void Missing_and_Reserve_never_go_below_zero()
    {
        // Negative stock counts as none, so Wood -5 is treated as 0 on hand.
        var budget = new MaterialBudget(new Dictionary<int, int> { [Wood] = -5, [Stone] = 3 });

        // Wood needs 2 with none usable, Stone needs 5 against 3, and item 9 has no entry, so all
        // of its 1 is missing.
        Assert.Equal(new Dictionary<int, int> { [Wood] = 2, [Stone] = 2, [9] = 1 },
            budget.Missing(new Dictionary<int, int> { [9] = 1, [Stone] = 5, [Wood] = 2 }));
        // A negative reservation leaves the 3 stone untouched.
        budget.Reserve(new Dictionary<int, int> { [Stone] = -4 });
        Assert.Equal(3, budget.Left(Stone));
        // Reserving 10 against 3 leaves 0, not -7.
        budget.Reserve(new Dictionary<int, int> { [Stone] = 10 });
        Assert.Equal(0, budget.Left(Stone));
    }
}

public class WalkOrderTests
{
    [Fact]
    public void Visits_nearest_first_and_breaks_ties_by_lower_id()
    {
        // Stops 8 and 3 are both 2 from the origin, so the lower id 3 goes first. From x -2, stop
        // 5 at x -5 is 3 away against 4 for stop 8, which shows the walk continues from each
        // accepted stop.
        var order = WalkOrder.Visit(new Spot(0, 0, 0),
            [Defense(8, x: 2), Defense(3, x: -2), Defense(5, x: -5)], _ => true);
        Assert.Equal([3L, 5L, 8L], order.Select(defense => defense.Id));
    }

    [Fact]
    public void A_refused_stop_does_not_move_the_position()
    {
        // From the refused stop 1 (x 1), 2 would be nearer; from the start, 3 is.
        var offered = new List<long>();
        var order = WalkOrder.Visit(new Spot(0, 0, 0),
            [Defense(1, x: 1), Defense(2, x: 3), Defense(3, x: -2.5)],
            defense => { offered.Add(defense.Id); return defense.Id != 1; });

        Assert.Equal([1L, 3L, 2L], offered);
        Assert.Equal([3L, 2L], order.Select(defense => defense.Id));
    }
}

public class YardTests
{
    /// <summary>
    /// The squares sit at x 0, 2, 6 and 6.001; the last two round to the same column, and the rows
    /// reach 3.
    /// </summary>
    private static readonly Yard Grid = Yard(
        Square("a", 1, 0, 0), Square("b", 1, 2, 0), Square("c", 3, 6, 0), Square("d", 2, 6.001, 2));

    [Fact]
    public void Columns_group_by_x_to_two_places_and_rows_are_the_largest_row()
    {
        Assert.Equal((3, 3), (Grid.Columns, Grid.Rows));
        // 2.001 and 2.003 round to 2.00 while 2.008 rounds to 2.01, giving two columns.
        Assert.Equal(2, Yard(Square("a", 1, 2.001, 0), Square("b", 1, 2.003, 0), Square("c", 1, 2.008, 0)).Columns);
    }

    /// <summary>
    /// Columns sit at x 0, 2 and 6. x 1.0 is equally far from the first two and keeps column 1. x 5
    /// is nearer 6 than 2, and x -9 falls to the first column.
    /// </summary>
    [Theory]
    [InlineData(1.0, 1)]
    [InlineData(1.1, 2)]
    [InlineData(-9, 1)]
    [InlineData(5, 3)]
    public void ColumnOf_is_the_nearest_column_keeping_the_lower_on_a_tie(double x, int column) =>
        Assert.Equal(column, Grid.ColumnOf(x));

    [Fact]
    public void ColumnAt_counts_in_the_average_spacing()
    {
        // The columns span x 0 to 6 over three columns, an average spacing of 3. So x 2 maps to 1
        // + 2/3 ≈ 1.667, even though column 2 actually sits at x 2.
        Assert.Equal(3.0, Grid.ColumnAt(6.0005), 3);
        Assert.Equal(1.667, Grid.ColumnAt(2), 3);
    }

    [Fact]
    public void SquareAt_matches_within_half_a_spot_on_the_ground_only()
    {
        // Height is ignored, so y 40 still matches b at x 2. For (2.3, z 0.41) each axis is under
        // 0.5 off b, but the ground distance of about 0.508 exceeds half a spot, so nothing
        // matches.
        Assert.Equal("b", Grid.SquareAt(new Spot(2.5, 40, 0))?.Name);
        Assert.Null(Grid.SquareAt(new Spot(2.3, 0, 0.41)));
        // (6, z 1.8) is within half a spot of d, which lies on row 2 in the third column. x 4 has
        // no square close enough.
        Assert.Equal(new GridPlace(2, 3), Grid.PlaceAt(new Spot(6, 0, 1.8)));
        Assert.Null(Grid.PlaceAt(new Spot(4, 0, 0)));
    }
}
