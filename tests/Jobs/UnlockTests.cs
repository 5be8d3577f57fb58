/*
 * Day-one unlocks in a story run, run through the host.
 */
using System.Text.Json.Nodes;

namespace DefenseManager.Tests.Jobs;

public sealed class UnlockTests
{
    [Fact]
    public void Door_upgrades_are_given_with_markers_and_taken_back_except_what_the_game_gave()
    {
        // The world starts with one fired entry. Recipe_100 is later kept on take-back because the
        // game gave it too, and the recipes line stays the same across both shows.
        var world = HostRun.World(world => world["fired"] = new JsonArray(40031));
        var run = HostRun.Start(world, HostRun.NewFolder(),
            "post set|doorunlock|1", "frames 2", "show", "post set|doorunlock|0", "frames 2", "show");

        var tags = run.Lines("tags: ");
        // Each given tag also gets a DefenseManager_Gave_ marker, which lets the take-back tell
        // its own grants apart.
        Assert.Contains("DefenseManager_Gave_Tag_FixDoorAdv, DefenseManager_Gave_Tag_UpgradeDoorAdv, FixDoorAdv", tags[0]);
        Assert.Contains("UpgradeDoorAdv", tags[0]);
        // After doorunlock is turned off, only the two starting tags remain.
        Assert.Equal("tags: RepairKit, TowerRing2", tags[1]);
        Assert.All(run.Lines("recipes: "), recipes => Assert.StartsWith("recipes: Production_100, Production_110;", recipes));
        Assert.Single(run.Lines("unlocks: took back Tag_FixDoorAdv"));
        Assert.Single(run.Lines("unlocks: kept Recipe_100: the game gave it too"));
    }

    [Theory]
    [InlineData("mode", "Sandbox")]
    [InlineData("endless", true)]
    [InlineData("challenge", 3)]
    public void Nothing_is_given_outside_a_story_run(string key, object value)
    {
        // Each case changes one key so the world is not a story run. fortunlock is then turned on,
        // yet no unlock is given and the tags stay at the starting pair.
        var world = HostRun.World(world => world[key] = JsonValue.Create(value));
        var run = HostRun.Start(world, HostRun.NewFolder(), "post set|fortunlock|1", "frames 2", "show");

        Assert.Empty(run.Lines("unlocks: gave"));
        Assert.Equal("tags: RepairKit, TowerRing2", run.Lines("tags: ")[0]);
    }
}
