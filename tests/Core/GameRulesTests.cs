/*
 * Covers three game-rule helpers: DayOneUnlocks, CrawlerDodge's rewrite of a rule string, and
 * DeviceAttackRate's clamping and interval. DayOneUnlocks runs against FakeUnlockGame. It gives
 * grants for the enabled groups with markers, takes back only what it marked, and returns one line
 * per grant it touched.
 */
using DefenseManager.Core;

namespace DefenseManager.Tests.Core;

public class DayOneUnlocksTests
{
    /// <summary>
    /// Only the first unlock group is enabled.
    /// </summary>
    private static readonly UnlockSettings DoorsOn = new(true, false, false);
    private readonly FakeUnlockGame _game = new();

    // Asserted by key: a Grant's ToString never returns (its Marker is printed, which has a Marker...).
    private IEnumerable<string> Held => _game.Held.Select(grant => grant.Key).Order(StringComparer.Ordinal);

    [Fact]
    public void Gives_with_markers_and_takes_back_only_what_it_gave()
    {
        var fromGame = new Grant.Tag("FixDoorAdv");
        _game.Held.Add(fromGame);

        // FixDoorAdv is already held without a marker, so it is not given. The three given grants
        // each get a marker, and a second run with the same settings changes nothing.
        Assert.Equal(["gave Tag_UpgradeDoorAdv", "gave Recipe_100", "gave Recipe_110"], DayOneUnlocks.Run(_game, DoorsOn));
        Assert.True(_game.Has(new Grant.Recipe(100).Marker));
        Assert.False(_game.Has(fromGame.Marker));
        Assert.Empty(DayOneUnlocks.Run(_game, DoorsOn));

        // Turning everything off takes back the marked grants along with their markers, leaving
        // the one the game gave.
        Assert.Equal(["took back Tag_UpgradeDoorAdv", "took back Recipe_100", "took back Recipe_110"],
            DayOneUnlocks.Run(_game, UnlockSettings.None));
        Assert.Equal(["Tag_FixDoorAdv"], Held);
    }

    [Fact]
    public void A_grant_shared_by_two_groups_stays_while_either_is_on()
    {
        // Enabling both groups and then dropping the first keeps Recipe_110, which the second
        // group also lists.
        DayOneUnlocks.Run(_game, new UnlockSettings(true, true, false));
        var lines = DayOneUnlocks.Run(_game, new UnlockSettings(false, true, false));
        Assert.DoesNotContain("took back Recipe_110", lines);
        Assert.True(_game.Has(new Grant.Recipe(110)));
    }

    [Fact]
    public void Keeps_what_the_game_gave_by_event_or_tag_and_drops_the_marker()
    {
        DayOneUnlocks.Run(_game, DoorsOn);
        // Once event 40411 has fired and the WorkDeskBook tag is held, three grants count as given
        // by the game too. They stay and only their markers go, while UpgradeDoorAdv is still
        // taken back.
        _game.Events.Add(40411);
        _game.Held.Add(new Grant.Tag("WorkDeskBook"));

        Assert.Equal(["kept Tag_FixDoorAdv: the game gave it too", "took back Tag_UpgradeDoorAdv",
            "kept Recipe_100: the game gave it too", "kept Recipe_110: the game gave it too"],
            DayOneUnlocks.Run(_game, UnlockSettings.None));
        Assert.Equal(["Recipe_100", "Recipe_110", "Tag_FixDoorAdv", "Tag_WorkDeskBook"], Held);
    }

    [Fact]
    public void Craft_unlocks_go_first_and_a_failed_gift_is_tried_again()
    {
        var fortifications = new UnlockSettings(false, false, true);
        _game.Ungivable.Add(new Grant.Tag("UpgradeDoorAdv2"));

        // The craft unlock goes out in a batch of its own before the rest. The failed gift leaves
        // no marker.
        Assert.Equal(["could not give Tag_UpgradeDoorAdv2", "gave Craft_313", "gave Recipe_313"],
            DayOneUnlocks.Run(_game, fortifications));
        Assert.Equal(["Craft_313"], _game.Gifts[0].Select(grant => grant.Key));
        Assert.False(_game.Has(new Grant.Tag("UpgradeDoorAdv2").Marker));

        _game.Ungivable.Clear();
        // Having no marker, the grant is given on the next run once it can arrive.
        Assert.Equal(["gave Tag_UpgradeDoorAdv2"], DayOneUnlocks.Run(_game, fortifications));
    }
}

public class CrawlerDodgeTests
{
    [Fact]
    public void Rewrite_changes_only_the_chance_of_each_crawlers_own_entry()
    {
        // Entries read id:name:chance, and only three-part entries with a listed id change. 9008
        // and 9109 take the first chance, and 9110 takes the second, written to three decimals
        // with its surrounding spaces dropped. Two- and four-part entries, a non-numeric id and
        // other ids stay as they were.
        var rules = "9008:a:1;9109:b:1; 9110:c:1 ;9001:d:1;9109:x; 9109:y:z:1;bad:e:1;";
        Assert.Equal("9008:a:0.25;9109:b:0.25;9110:c:0.333;9001:d:1;9109:x; 9109:y:z:1;bad:e:1;",
            new CrawlerDodge(0.25f, 0.3333f).Rewrite(rules));
    }
}

public class DeviceAttackRateTests
{
    /// <summary>
    /// Zero and infinity keep the game's rate of 1; other requests are clamped to between 0.25 and
    /// 10.
    /// </summary>
    [Theory]
    [InlineData(0f, 1f)]
    [InlineData(float.PositiveInfinity, 1f)]
    [InlineData(0.1f, 0.25f)]
    [InlineData(20f, 10f)]
    [InlineData(2.5f, 2.5f)]
    public void Unusable_requests_keep_the_game_rate_and_others_are_clamped(float requested, float value) =>
        Assert.Equal(value, DeviceAttackRate.From(requested).Value);

    /// <summary>
    /// The interval is seconds divided by rate: 10 s at rate 2 gives 5 and at 0.5 gives 20.
    /// Negative seconds come back unchanged.
    /// </summary>
    [Theory]
    [InlineData(2f, 10f, 5f)]
    [InlineData(0.5f, 10f, 20f)]
    [InlineData(2f, -4f, -4f)]
    public void Interval_shrinks_as_the_rate_grows_leaving_unusable_seconds(float rate, float seconds, float interval) =>
        Assert.Equal(interval, DeviceAttackRate.From(rate).Interval(seconds));
}
