/*
 * The start, the Settings tab and the patches the settings drive, run through the host as the
 * game runs the plugin.
 */
namespace DefenseManager.Tests.Jobs;

public sealed class SettingsTests
{
    [Fact]
    public void Start_binds_every_setting_logs_the_start_and_hooks_each_patch()
    {
        // A run on the sample world with no config file present, so every setting is written at
        // its default.
        var run = HostRun.StartOnSample("frames 2");

        var config = File.ReadAllText(run.ConfigFile);
        foreach (var setting in new[]
                 {
                     "PanelKey = None", "LayoutControls = True", "DefaultMode = WaveOnly", "ProximityRange = 15",
                     "CrawlerDodgeChance = 0.25", "ArmoredCrawlerDodgeChance = 0.25", "DeviceAttackRate = 1",
                     "AllowDuringWaves = False", "DoorUpgradesFromDayOne = False", "WindowUpgradesFromDayOne = False",
                     "FortificationsFromDayOne = False", "PanelSize = 1",
                 })
            Assert.Contains(setting, config);
        // The config must also carry the "##" description line for ProximityRange, not only its
        // value.
        Assert.Contains("## How close, in meters, a living zombie must come", config);
        Assert.Contains("===== Defense Manager 0.10.0 started", File.ReadAllText(Path.Combine(run.Folder, "BepInEx", "defense-manager.log")));
        // Assert.Single makes each hook message appear exactly once, so hooking any patch twice
        // would fail here.
        foreach (var hook in new[] { "hotkeys are blocked", "clicks go to the panel", "page messages are read",
                     "hooked the crawler dodge rules", "device attack rate left at the game's", "hooked the wave lock" })
            Assert.Single(run.Lines(hook));
        Assert.Empty(run.Lines("could not hook"));
    }

    [Fact]
    public void Each_setting_from_the_page_is_saved_applied_and_answered()
    {
        // Twelve posts are sent. proximityrange 150 is over range, crawlerdodge 0.33 does not come
        // back as given, and the last two posts use an unknown key and a non-numeric value.
        var run = HostRun.StartOnSample("frames 2",
            "post set|layoutcontrols|0", "post set|defaultmode|AlwaysOn", "post set|proximityrange|150",
            "post set|crawlerdodge|0.33", "post set|armoredcrawlerdodge|0.5", "post set|attackrate|3",
            "post set|wavework|1", "post set|doorunlock|1", "post set|windowunlock|1", "post set|fortunlock|1",
            "post set|nosuchkey|1", "post set|wavework|yes", "frames 2");

        var config = File.ReadAllText(run.ConfigFile);
        foreach (var saved in new[]
                 {
                     "LayoutControls = False", "DefaultMode = AlwaysOn", "ProximityRange = 100", "CrawlerDodgeChance = 0.35",
                     "ArmoredCrawlerDodgeChance = 0.5", "DeviceAttackRate = 3", "AllowDuringWaves = True",
                     "DoorUpgradesFromDayOne = True", "WindowUpgradesFromDayOne = True", "FortificationsFromDayOne = True",
                 })
            Assert.Contains(saved, config);
        foreach (var applied in new[] { "Layout controls off", "power default AlwaysOn, proximity range 100 m",
                     "crawler 0.35, armored crawler 0.5", "work during waves allowed", "doors on, windows on, fortifications on" })
            Assert.Single(run.Lines(applied));
        // Ten posts are accepted. Nine answer "Setting saved." and one, the attack rate, says it
        // waits for the next start (9 + 1 = 10). The remaining 2 of 12 are the posts counted on
        // the next line.
        Assert.Equal(9, run.Lines("status(\"Setting saved.\",").Length);
        Assert.Single(run.Lines("status(\"Setting saved. It takes effect at the next game start.\","));
        Assert.Equal(2, run.Lines("page said: slmod|defensemanager|set|").Length);
    }

    [Fact]
    public void A_setting_out_of_range_in_the_config_file_is_clamped_and_applied_at_start()
    {
        var folder = HostRun.NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "com.dev.survivallog.defensemanager.cfg"),
            "[Power]\nProximityRange = 150\nDefaultMode = Sometimes\n");

        var run = HostRun.Start(HostRun.World(), folder, "frames 1");

        // Start clamps 150 to 100, falls back to WaveOnly for the unknown mode, and writes the
        // clamped value back to the file.
        Assert.Single(run.Lines("power default WaveOnly, proximity range 100 m"));
        Assert.Contains("ProximityRange = 100", File.ReadAllText(run.ConfigFile));
    }

    [Fact]
    public void The_crawler_chances_are_written_into_the_dodge_rules_when_a_dodge_is_rolled()
    {
        var run = HostRun.StartOnSample("frames 2", "post set|crawlerdodge|0.1", "frames 2", "show", "zombie 3 3", "frames 2", "show");

        var rules = run.Lines("dodge rules: ");
        // The first show comes before any zombie, so the crawler entries 9008 and 9109 still read
        // 1; only 9001 already carries the new 0.1.
        Assert.Equal("dodge rules: 9008:1:1;9109:1:1;9110:1:1;9001:1:0.1", rules[0]);
        // After the zombie appears, 9008 and 9109 take the crawler chance 0.1, while 9110 keeps
        // 0.25, matching the armored default left unchanged.
        Assert.Equal("dodge rules: 9008:1:0.1;9109:1:0.1;9110:1:0.25;9001:1:0.1", rules[1]);
    }

    [Fact]
    public void Device_intervals_are_divided_by_the_attack_rate_read_at_start()
    {
        var world = HostRun.World();
        var folder = HostRun.NewFolder();
        // The rate is set to 2 in the first run, yet its intervals stay 2/2/5 because the rate is
        // read only at start.
        var first = HostRun.Start(world, folder, "post set|attackrate|2", "frames 2", "show");
        var second = HostRun.Start(world, folder, "show");

        Assert.EndsWith("intervals 2/2/5", first.Defense(9004));
        Assert.Single(second.Lines("device attack rate x2"));
        // The second start reads rate 2 and halves each interval: 2/2/5 becomes 1/1/2.5.
        Assert.EndsWith("intervals 1/1/2.5", second.Defense(9004));
    }

    [Fact]
    public void During_a_wave_repairs_are_refused_unless_work_during_waves_is_on()
    {
        var run = HostRun.StartOnSample("wave on", "frames 2", "post repair|9004", "frames 2",
            "post set|wavework|1", "post repair|9004", "frames 2", "show");

        var statuses = run.Statuses;
        Assert.Contains("A zombie wave is on", statuses[0]);
        // Statuses[1] is the answer to the wavework post, so the repair answer comes third.
        Assert.Contains("Repairing Mechanical Chainsaw.", statuses[2]);
        Assert.Contains("wave on, work open", run.Output);
    }
}
