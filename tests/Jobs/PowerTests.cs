/*
 * Power modes pressed on the panel and the automatic power pass, run through the host.
 */
using System.Text.Json.Nodes;

namespace DefenseManager.Tests.Jobs;

public sealed class PowerTests
{
    [Fact]
    public void A_defense_and_a_type_mode_are_kept_under_the_save_shown_and_read_back_after_a_restart()
    {
        var world = HostRun.World();
        var folder = HostRun.NewFolder();
        var first = HostRun.Start(world, folder, "frames 2", "post toggle",
            "post power|9004|AlwaysOn", "post powertype|9005|Proximity", "frames 2");
        var second = HostRun.Start(world, folder, "post toggle", "frames 3");

        Assert.Contains("Mechanical Chainsaw set to Always on.", first.Statuses[0]);
        Assert.Contains("Every Electric Fence set to Proximity.", first.Statuses[1]);
        var file = File.ReadAllText(first.PowerFile);
        // Each saved line holds save name, scope, key and mode, split by tabs. The defense entry
        // is keyed by a colon-joined value rather than the posted id 9004. The type entry stores
        // 504 rather than the posted id 9005.
        Assert.Contains("Save01\tdefense\t503:45:0:30\tAlwaysOn", file);
        Assert.Contains("Save01\ttype\t504\tProximity", file);
        Assert.Contains(first.Scripts, script => script.Contains("__sldefense.show(") && script.Contains("\"own\":\"AlwaysOn\""));
        var reopened = second.Scripts.Last(script => script.Contains("__sldefense.open("));
        Assert.Contains("\"own\":\"AlwaysOn\"", reopened);
        Assert.Contains("\"typeOwn\":\"Proximity\"", reopened);
        // After the restart the chainsaw must not be switched off. No such line shows that the
        // read-back AlwaysOn mode is in force rather than the default.
        Assert.Empty(second.Lines("power off: Mechanical Chainsaw"));
    }

    [Fact]
    public void A_press_with_no_save_on_a_defense_with_no_switch_or_with_an_unreadable_file_changes_nothing()
    {
        // Setting "save" to null gives a world with no save, so the press has nowhere to be kept
        // and only a status comes back.
        var noSave = HostRun.Start(HostRun.World(world => world["save"] = null), HostRun.NewFolder(),
            "frames 1", "post power|9004|AlwaysOn", "frames 1");
        var folder = HostRun.NewFolder();
        // A directory is made at the power file's path, so the file exists as a name but cannot be
        // read as text.
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config", "com.dev.survivallog.defensemanager.power.txt"));
        // 9003 is pressed before 9004, so Statuses[0] holds the no-switch refusal and Statuses[1]
        // the file-read failure. Swapping the posts would swap the indexes checked below.
        var unreadable = HostRun.Start(HostRun.World(), folder,
            "frames 1", "post power|9003|AlwaysOn", "post power|9004|AlwaysOn", "frames 1");

        Assert.Contains("this game has no save yet", noSave.Statuses.Last());
        Assert.Contains("That defense has no power switch.", unreadable.Statuses[0]);
        Assert.Contains("The power settings file could not be read", unreadable.Statuses[1]);
    }

    [Fact]
    public void Automatic_power_switches_each_defense_by_its_mode_as_waves_and_zombies_come_and_go()
    {
        // Defense 9007 is added and later posted as Default. It never appears in the expected
        // list, so the test also pins that it is not switched in this sequence.
        var world = HostRun.World(world => world["defenses"]!.AsArray().Add(
            JsonNode.Parse("""{ "id": 9007, "type": 503, "x": 1.5, "z": 6, "health": 120, "max": 120, "on": true }""")));
        var run = HostRun.Start(world, HostRun.NewFolder(),
            "post powertype|9005|Proximity", "post power|9007|Default", "frames 3",
            "wave on", "frames 22", "wave off", "zombie -4 7", "frames 22", "leave", "frames 22", "frames 50");

        // Cutting each line at "power o" drops any prefix the log adds and matches both "power on"
        // and "power off".
        var switches = run.Lines("power o").Select(line => line[(line.IndexOf("power o", StringComparison.Ordinal))..]).ToArray();
        // Trace: at start no wave and no zombie, so the chainsaw goes off. "wave on" turns it on.
        // After "wave off" the zombie at -4 7 keeps the chainsaw on and brings the fence on
        // through proximity. After "leave" the chainsaw goes off, and the fence follows only once
        // 10 game minutes pass with no zombie.
        Assert.Equal(
        [
            "power off: Mechanical Chainsaw (9004), Wave only, no wave is running and no zombies are at the base",
            "power on: Mechanical Chainsaw (9004), Wave only, a wave is running",
            "power on: Electric Fence (9005), Proximity, a zombie is in range",
            "power off: Mechanical Chainsaw (9004), Wave only, no wave is running and no zombies are at the base",
            "power off: Electric Fence (9005), Proximity, no zombie in range for 10 game minutes",
        ], switches);
    }
}
