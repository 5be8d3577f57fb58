/*
 * The panel in the game's web UI: the HUD button, opening and closing, the work the page asks
 * for, the Layout bar and a reloaded page, run through the host.
 */
using System.Text.Json.Nodes;

namespace DefenseManager.Tests.Jobs;

/// <summary>
/// Each test runs the host in its own process through HostRun, then checks the lines it printed and
/// the scripts it sent the page.
/// </summary>
public sealed class PanelTests
{
    /// <summary>
    /// The world's home and afterDisaster keys set the game state shown in the log; the page gets
    /// the live call once.
    /// </summary>
    [Theory]
    [InlineData("home", true, "HUD button shown (HomeBase)", "live(true")]
    [InlineData("home", false, "HUD button hidden (Expedition)", "live(false")]
    [InlineData("afterDisaster", false, "HUD button hidden (NoGame)", "live(false")]
    public void The_hud_button_shows_only_at_home(string key, bool value, string logged, string sent)
    {
        var run = HostRun.Start(HostRun.World(world => world[key] = value), HostRun.NewFolder(), "frames 8");

        Assert.Single(run.Lines(logged));
        Assert.Single(run.Lines(sent));
    }

    [Fact]
    public void The_button_the_key_and_esc_open_and_close_the_panel_and_hold_back_the_game()
    {
        var folder = HostRun.NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        // The config sets the panel key to F8, which the page receives in live.
        File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "com.dev.survivallog.defensemanager.cfg"), "[Controls]\nPanelKey = F8\n");

        // Q and F8 are each pressed twice, and only one of each press reaches the game. The panel
        // opens by toggle and by F8, and closes by Escape and by the close post.
        var run = HostRun.Start(HostRun.World(), folder, "frames 8",
            "post toggle", "frames 1", "key Q", "key Mouse0", "key Escape", "frames 1", "key Q",
            "typing on", "key F8", "typing off", "key F8", "post close", "frames 1", "web hello");

        Assert.Single(run.Lines("live(true,\"F8\")"));
        Assert.Equal(2, run.Lines("panel opened").Length);
        Assert.Equal(2, run.Lines("page: close()").Length);
        Assert.Single(run.Lines("game: hotkey Q handled"));
        Assert.Single(run.Lines("game: hotkey F8 handled"));
        Assert.Single(run.Lines("first click routed to the panel"));
        Assert.Single(run.Lines("game: web message hello"));
        // Plain page messages reach the game, but slmod messages don't.
        Assert.Empty(run.Lines("game: web message slmod"));
    }

    [Fact]
    public void Each_press_queues_the_work_and_answers_it()
    {
        // Each post gives one status, in order; show then prints each defense with its queued
        // action.
        var run = HostRun.StartOnSample("frames 1", "post repairrow|2", "post repair|9001", "post remove|9003",
            "post repairall", "post clearbroken", "frames 2", "show");

        Assert.Equal(
        [
            "Every defense is in full repair.",
            "Repairing Spike Trap.",
            "Removing Barbed Wire Fence.",
            "Repairing 1 defense, 1 more already queued. 1 left for lack of materials: Spike Trap needs 4 more Nails. 1 can't be repaired right now: it has no repair.",
            "Removing 1 broken defense.",
        ], run.Statuses.Select(Text));
        // 9001 and 9004 get one action code, and 9002 and 9003 another.
        Assert.Contains("queued action 9121,", run.Defense(9001));
        Assert.Contains("queued action 199,", run.Defense(9002));
        Assert.Contains("queued action 199,", run.Defense(9003));
        Assert.Contains("queued action 9121,", run.Defense(9004));
    }

    [Theory]
    [InlineData("""{ "home": false }""", "Go home first: your defenses are there.")]
    [InlineData("""{ "playerQueue": 1, "appendQueue": false }""", "Finish or cancel your queued actions first.")]
    public void A_press_away_or_over_the_players_own_queue_is_refused(string change, string refusal)
    {
        var world = HostRun.World(world =>
        {
            // DeepClone is needed because a JsonNode can belong to only one parent.
            foreach (var (key, value) in JsonNode.Parse(change)!.AsObject()) world[key] = value!.DeepClone();
        });
        var run = HostRun.Start(world, HostRun.NewFolder(),
            "frames 1", "post repair|9001", "frames 1");

        Assert.Equal(refusal, Text(run.Statuses[0]));
    }

    [Fact]
    public void Packages_install_from_the_yard_or_from_the_bank_on_a_free_square_of_the_players()
    {
        // Posts in order: Pos07 takes 503 out of the bank, Pos01 and Pos09 are not free, 506 has
        // no package, and the second Pos06 comes while an install is running.
        var sample = HostRun.StartOnSample("frames 1", "post install|HomeBuildingTowerPos07|503",
            "post install|HomeBuildingTowerPos01|502", "post install|HomeBuildingTowerPos09|502",
            "post install|HomeBuildingTowerPos06|506", "post install|HomeBuildingTowerPos06|502", "frames 1", "show");
        // With one yard spot taken, the bank package has nowhere to go.
        var full = HostRun.Start(HostRun.World(world => world["packageSpots"] = 1), HostRun.NewFolder(),
            "frames 1", "post install|HomeBuildingTowerPos07|503", "frames 1");
        // Without the bank, the missing mod is logged once and a yard package still installs.
        var noBank = HostRun.Start(HostRun.World(world => world.Remove("bank")), HostRun.NewFolder(),
            "frames 1", "post install|HomeBuildingTowerPos06|502", "frames 1", "show");

        Assert.Equal(
        [
            "Installing Mechanical Chainsaw. Took it out of Package Bank, it is in the yard now.",
            "That square is not free any more.",
            "That square is not free any more.",
            "No package of that defense in the yard or in Package Bank.",
            "Already installing something: let it finish first.",
        ], sample.Statuses.Select(Text));
        Assert.Contains("installing: 100002 on HomeBuildingTowerPos07", sample.Output);
        Assert.Equal("Mechanical Chainsaw is in Package Bank, but every yard package spot is full.", Text(full.Statuses[0]));
        Assert.Single(noBank.Lines("Package Bank 0.5.0 or newer is not installed"));
        Assert.Equal("Installing Barbed Wire Fence.", Text(noBank.Statuses[0]));
        Assert.Contains("installing: 100001 on HomeBuildingTowerPos06", noBank.Output);
    }

    [Fact]
    public void The_layout_bar_counts_the_work_and_goes_when_its_setting_is_off()
    {
        var run = HostRun.Start(HostRun.World(world => world["layout"] = true), HostRun.NewFolder(),
            "frames 2", "post remove|9001", "frames 1", "post set|layoutcontrols|0", "frames 22");

        var bars = run.Lines("layout(");
        // Queuing removal of 9001 drops the repair count from 4 to 3.
        Assert.EndsWith("layout({\"note\":null,\"locked\":null,\"repairAll\":4,\"clearAll\":1})", bars[0]);
        Assert.EndsWith("layout({\"note\":null,\"locked\":null,\"repairAll\":3,\"clearAll\":1})", bars[1]);
        // Turning layoutcontrols off sends layout(null).
        Assert.EndsWith("layout(null)", bars[2]);
        Assert.EndsWith("Removing Spike Trap. Work starts when you leave Layout.", Text(run.Statuses[0]));
    }

    [Fact]
    public void Unchanged_rows_go_as_references_and_a_reloaded_page_gets_everything_again()
    {
        // Opening and waiting sends rows; the repair press changes 9001; ready stands for a
        // reloaded page.
        var run = HostRun.StartOnSample("frames 8", "post toggle", "frames 25", "post repair|9001", "frames 1",
            "post ready", "frames 1");

        var shown = Array.FindLastIndex(run.Scripts, script => script.Contains("__sldefense.show("));
        // In the last delta, unchanged rows are ids and only 9001 goes whole.
        Assert.Contains("\"defenses\":[\"9003\",\"9005\",\"9004\"", run.Scripts[shown]);
        Assert.Contains("{\"id\":\"9001\"", run.Scripts[shown]);
        var reloaded = run.Scripts[(shown + 1)..];
        // After the reload the words go first and every row goes whole, icons included.
        Assert.StartsWith("window.__sldefenseWords={\"broken\":\"Broken\"", reloaded[0]);
        Assert.Contains("{\"id\":\"9003\"", reloaded[0]);
        Assert.Contains("\"icon\":\"images/Tower/barbed_wire.png\"", reloaded[0]);
        Assert.Contains("{\"id\":\"9006\",\"type\":506,\"name\":\"Sandbag Wall\",\"icon\":null", reloaded[0]);
        // The reloaded page is sent live and layout state again.
        Assert.Contains(reloaded, script => script.Contains("__sldefense.live(true"));
        Assert.Contains(reloaded, script => script.Contains("__sldefense.layout(null)"));
    }

    [Fact]
    public void The_panel_speaks_the_games_language()
    {
        var run = HostRun.Start(HostRun.World(world => world["language"] = "zh"), HostRun.NewFolder(),
            "frames 1", "post clearbroken", "frames 1");

        // Scripts[1] carries the Chinese words, and the status is in Chinese too.
        Assert.StartsWith("window.__sldefenseWords={\"broken\":\"损毁\"", run.Scripts[1]);
        Assert.Equal("正在拆除 1 个损毁的防御设施。", Text(run.Statuses[0]));
    }

    /// <summary>The message of a status call.</summary>
    private static string Text(string status) =>
        System.Text.Json.JsonSerializer.Deserialize<string>(status[(status.IndexOf("status(", StringComparison.Ordinal) + 7)..status.LastIndexOf(",", status.LastIndexOf(",") - 1)])!;
}
