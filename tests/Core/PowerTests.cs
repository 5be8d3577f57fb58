/*
 * Tests the power feature end to end. PowerPlanner decides the state each mode needs from wave,
 * base, nearness and hold facts. PowerControl.Run applies that against FakePowerGame and reports
 * each switch it makes. PowerFile keeps per-save tab-separated lines in one shared text. PowerSlot
 * follows the current save and reads and writes that text through FakePowerFile. PowerPress turns
 * a page press into the sentence the player sees; the Make helpers build units, policies and
 * surveys.
 */
using DefenseManager.Core;
using static DefenseManager.Tests.Core.Make;

namespace DefenseManager.Tests.Core;

public class PowerPlannerTests
{
    /// <summary>
    /// AlwaysOn is on with no facts; WaveOnly is on with the wave or base fact and off with only
    /// near and held; Proximity is on with near or held and off with only wave and base;
    /// GameDefault gives null, leaving the state to the game.
    /// </summary>
    [Theory]
    [InlineData(PowerMode.AlwaysOn, false, false, false, false, true)]
    [InlineData(PowerMode.WaveOnly, true, false, false, false, true)]
    [InlineData(PowerMode.WaveOnly, false, true, false, false, true)]
    [InlineData(PowerMode.WaveOnly, false, false, true, true, false)]
    [InlineData(PowerMode.Proximity, true, true, false, false, false)]
    [InlineData(PowerMode.Proximity, false, false, true, false, true)]
    [InlineData(PowerMode.Proximity, false, false, false, true, true)]
    [InlineData(PowerMode.GameDefault, true, true, true, true, null)]
    public void Each_mode_reads_only_its_own_facts(PowerMode mode, bool wave, bool atBase, bool near, bool held, bool? on) =>
        Assert.Equal(on, PowerPlanner.Need(mode, wave, atBase, near, held).IsOn);

    [Fact]
    public void Near_is_within_range_on_the_ground_edge_included()
    {
        // The middle coordinate is ignored, so a spot at height 50 still counts; from (1,1) to
        // (7,9) is 6 by 8, exactly 10, so the edge is near.
        Assert.True(PowerPlanner.IsNear(new Spot(1, 0, 1), [new Spot(90, 0, 90), new Spot(7, 50, 9)], 10));
        // From (1,1) to (7,9.1) is just over 10, so it is not near.
        Assert.False(PowerPlanner.IsNear(new Spot(1, 0, 1), [new Spot(7, 0, 9.1)], 10));
    }

    /// <summary>
    /// Held only while clock minus lastNear is from 0 to 599: 699-100 = 599 is held, 700 is not, a
    /// clock before lastNear is not, and no lastNear never holds.
    /// </summary>
    [Theory]
    [InlineData(null, 5, false)]
    [InlineData(100, 699, true)]
    [InlineData(100, 700, false)]
    [InlineData(100, 99, false)]
    public void Held_for_less_than_ten_minutes_after_the_last_near(int? lastNear, int clock, bool held) =>
        Assert.Equal(held, PowerPlanner.IsHeld(lastNear, clock));
}

public class PowerControlTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty game and a
    /// fresh control.
    /// </summary>
    private readonly PowerControl _control = new();
    private readonly FakePowerGame _game = new();

    private IEnumerable<(long, bool, bool)> Run(PowerPolicy policy) =>
        _control.Run(_game, policy, 5).Select(change => (change.Defense.Id, change.IsOn, change.IsDone));

    [Fact]
    public void Switches_only_managed_defenses_whose_state_differs_from_their_mode()
    {
        // Unit 3 has no type setting and the global mode is GameDefault, so it is left as it is;
        // broken unit 4 and non-electrical unit 5 are skipped.
        _game.Units.AddRange([Unit(1, configId: 1), Unit(2, configId: 2, isOn: true), Unit(3, configId: 3, isOn: true),
            Unit(4, configId: 1, broken: true), Unit(5, configId: 1, electrical: false)]);
        var policy = Policy(PowerMode.GameDefault, (1, PowerMode.AlwaysOn), (2, PowerMode.WaveOnly));

        Assert.Equal([(1L, true, true), (2L, false, true)], Run(policy));
        // A second run reports nothing, because each unit already matches its mode.
        Assert.Empty(Run(policy));
        _game.Zombies.Add(new Spot(500, 0, 500));
        // A zombie anywhere, even far away, turns the WaveOnly unit on.
        Assert.Equal([(2L, true, true)], Run(policy));
    }

    [Fact]
    public void A_zombie_in_range_holds_proximity_power_on_for_ten_minutes_of_one_game()
    {
        _game.Units.Add(Unit(1));
        var policy = Policy(PowerMode.Proximity);
        // Zombie at distance 5 from the origin, so it is in range.
        _game.Zombies.Add(new Spot(3, 0, 4));
        _game.Clock = 1000;
        Assert.Equal([(1L, true, true)], Run(policy));
        _game.Zombies.Clear();
        _game.Clock = 1599;
        // 599 after the last near, so power is still held and nothing changes.
        Assert.Empty(Run(policy));
        _game.Clock = 1600;
        Assert.Equal([(1L, false, true)], Run(policy));

        _game.Zombies.Add(new Spot(3, 0, 4));
        Run(policy);
        _game.Zombies.Clear();
        _game.Load = new GameLoad(1, 2);
        // After a new GameLoad the last near is not carried over, so power drops at once, with no
        // time passed.
        Assert.Equal([(1L, false, true)], Run(policy));
    }

    [Fact]
    public void A_refused_switch_is_reported_once_and_retried_until_it_takes()
    {
        _game.Units.Add(Unit(1));
        _game.Refuse.Add(1);
        var policy = Policy(PowerMode.AlwaysOn);

        // The refused switch is reported once with IsDone false.
        Assert.Equal([(1L, true, false)], Run(policy));
        Assert.Empty(Run(policy));
        // The second run retried the switch without reporting it again.
        Assert.Equal(2, _game.Switches);
        _game.Refuse.Clear();
        Assert.Equal([(1L, true, true)], Run(policy));
    }

    [Fact]
    public void A_locked_base_is_left_alone()
    {
        _game.Units.Add(Unit(1));
        _game.Locked = true;
        Assert.Empty(Run(Policy(PowerMode.AlwaysOn)));
        // A locked base gets no switch attempts at all.
        Assert.Equal(0, _game.Switches);
    }
}

public class PowerFileTests
{
    /// <summary>
    /// One defense key has a negative coordinate, to check that keys sort by number rather than by
    /// text.
    /// </summary>
    private static readonly PowerSettings Settings = PowerSettings.None
        .WithType(10, PowerMode.AlwaysOn).WithType(9, PowerMode.Proximity)
        .WithDefense(new DefenseKey(7, 15, 0, 2), PowerMode.WaveOnly)
        .WithDefense(new DefenseKey(7, -5, 0, 20), PowerMode.GameDefault);

    [Fact]
    public void Write_keeps_other_lines_and_rewrites_this_save_in_a_stable_order()
    {
        // This save's type 3 line is dropped because Settings has no type 3, while its malformed
        // Banana line is kept as it stands.
        var text = PowerFile.Header + "\n# my note\r\nother\tdefense\t7:1:0:2\tAlwaysOn\n"
            + "My%20Save\ttype\t3\tWaveOnly\nMy%20Save\ttype\t4\tBanana\n";

        var written = PowerFile.Write(text, "My Save", Settings);

        // CRLF becomes LF and other lines keep their place. This save's lines follow, defenses
        // before types, each sorted numerically (-5 before 15, 9 before 10). The save name is
        // written %20 for the space, and GameDefault is written Default.
        Assert.Equal(PowerFile.Header + "\n# my note\nother\tdefense\t7:1:0:2\tAlwaysOn\nMy%20Save\ttype\t4\tBanana\n"
            + "My%20Save\tdefense\t7:-5:0:20\tDefault\nMy%20Save\tdefense\t7:15:0:2\tWaveOnly\n"
            + "My%20Save\ttype\t9\tProximity\nMy%20Save\ttype\t10\tAlwaysOn\n", written);
        // Writing the written text again changes nothing.
        Assert.Equal(written, PowerFile.Write(written, "My Save", Settings));
        var read = PowerFile.Read(written, "My Save");
        Assert.Equal(Settings.Defenses, read.Defenses);
        Assert.Equal(Settings.Types, read.Types);
        Assert.Equal(PowerMode.AlwaysOn, PowerFile.Read(written, "other").DefenseSetting(new DefenseKey(7, 1, 0, 2)));
    }

    [Fact]
    public void Read_takes_only_this_saves_well_formed_lines_the_last_winning()
    {
        // The save "#s" is written "%23s", so the comment "#s ..." must not be read as its line.
        var text = string.Join("\n", "type\t3\tWaveOnly", "type\t3\tproximity", "type\t-3\tAlwaysOn", "type\t4\tBanana",
            "defense\t1:2\tAlwaysOn", "type\t7\tAlwaysOn\tx").Replace("type", "%23s\ttype").Replace("defense", "%23s\tdefense")
            + "\nt\ttype\t5\tAlwaysOn\n#s\ttype\t6\tAlwaysOn\n";

        var read = PowerFile.Read(text, "#s");

        Assert.Equal(new Dictionary<int, PowerMode> { [3] = PowerMode.Proximity }, read.Types);
        Assert.Empty(read.Defenses);
    }
}

public class PowerSlotTests
{
    private readonly FakePowerFile _file = new();
    private readonly PowerSlot _slot;

    public PowerSlotTests() => _slot = new PowerSlot(_file);

    [Fact]
    public void Follow_reports_only_a_move_to_another_save()
    {
        // True only on a move from one known save to a different one: the first save, null, and a
        // return to the same save after null are not moves.
        Assert.False(_slot.Follow("A"));
        Assert.False(_slot.Follow(null));
        Assert.False(_slot.Follow("A"));
        _slot.Follow(null);
        Assert.True(_slot.Follow("B"));
        Assert.False(_slot.Follow("B"));
    }

    [Fact]
    public void Load_reads_each_save_once()
    {
        _file.Text = "A\ttype\t3\tWaveOnly\n";
        // No save has been followed yet.
        Assert.Equal(SettingsLoad.NoSave, _slot.Load());
        _slot.Follow("A");
        _file.ReadFails = true;
        // A failed read is reported, and the next Load tries again.
        Assert.Equal(SettingsLoad.Unreadable, _slot.Load());
        _file.ReadFails = false;
        Assert.Equal(SettingsLoad.Read, _slot.Load());
        Assert.Equal(PowerMode.WaveOnly, _slot.Settings.TypeSetting(3));
        Assert.Equal(SettingsLoad.AlreadyRead, _slot.Load());

        _slot.Follow("B");
        // Following another save clears the settings before anything is loaded.
        Assert.Null(_slot.Settings.TypeSetting(3));
        Assert.Equal(SettingsLoad.Read, _slot.Load());
    }

    [Fact]
    public void Edits_write_through_keeping_lines_written_since_the_load()
    {
        var key = new DefenseKey(7, 1, 0, 1);
        _slot.Follow("A");
        // Before a successful Load an edit is refused as Unreadable.
        Assert.Equal(SettingsEdit.Unreadable, _slot.SetType(3, PowerMode.AlwaysOn));
        _slot.Load();
        // Another save's line appears in the file after the load; the edit below must keep it, so
        // the edit rereads the file before writing.
        _file.Text = "B\ttype\t3\tWaveOnly\n";

        Assert.Equal(SettingsEdit.Saved, _slot.SetType(3, PowerMode.AlwaysOn));
        Assert.Equal(PowerMode.WaveOnly, PowerFile.Read(_file.Text, "B").TypeSetting(3));
        Assert.Equal(PowerMode.AlwaysOn, PowerFile.Read(_file.Text, "A").TypeSetting(3));

        _file.WriteFails = true;
        Assert.Equal(SettingsEdit.NotSaved, _slot.SetDefense(key, PowerMode.Proximity));
        // A failed write still keeps the change in memory.
        Assert.Equal(PowerMode.Proximity, _slot.Settings.DefenseSetting(key));
        _file.ReadFails = true;
        Assert.Equal(SettingsEdit.Unreadable, _slot.SetType(3, null));
        // A failed reread refuses the edit and leaves memory as it was.
        Assert.Equal(PowerMode.AlwaysOn, _slot.Settings.TypeSetting(3));
        _slot.Follow(null);
        Assert.Equal(SettingsEdit.NoSave, _slot.SetType(3, null));
    }
}

public class PowerPressTests
{
    private readonly FakePowerFile _file = new();
    private readonly PowerSlot _slot;
    /// <summary>
    /// Unit 1 is the only switch, a Gun of type 9; unit 2 is not electrical.
    /// </summary>
    private readonly PowerScene _scene = new([Unit(1, configId: 9, name: "Gun"), Unit(2, electrical: false)],
        false, [], 0, false, new GameLoad(1, 1));

    public PowerPressTests()
    {
        _slot = new PowerSlot(_file);
        _slot.Follow("A");
        _slot.Load();
    }

    /// <summary>
    /// WaveOnly is passed as the global mode that a cleared type setting falls back to.
    /// </summary>
    private string Set(PowerTarget target, long id, PowerMode? mode) =>
        PowerPress.Set(target, id, mode, _scene, _slot, PowerMode.WaveOnly);

    [Fact]
    public void Press_needs_a_scene_and_a_switch()
    {
        // A null scene gives NoGame. A non-electrical unit or an id not in the scene gives
        // NoSwitch, and nothing is written.
        Assert.Equal(Texts.NoGame.En, PowerPress.Set(PowerTarget.Defense, 1, PowerMode.AlwaysOn, null!, _slot, PowerMode.WaveOnly));
        Assert.Equal(Texts.NoSwitch.En, Set(PowerTarget.Defense, 2, PowerMode.AlwaysOn));
        Assert.Equal(Texts.NoSwitch.En, Set(PowerTarget.Type, 99, PowerMode.AlwaysOn));
        Assert.Equal("", _file.Text);
    }

    [Fact]
    public void A_cleared_setting_names_the_mode_it_now_follows()
    {
        // Clearing the defense falls back to its type (Proximity); clearing the type then falls
        // back to the global WaveOnly.
        Assert.Equal("Gun set to Always on.", Set(PowerTarget.Defense, 1, PowerMode.AlwaysOn));
        Assert.Equal("Every Gun set to Proximity.", Set(PowerTarget.Type, 1, PowerMode.Proximity));
        Assert.Equal("Gun now follows its type setting (Proximity).", Set(PowerTarget.Defense, 1, null));
        Assert.Equal("Every Gun now follows the global setting (Wave only).", Set(PowerTarget.Type, 1, null));
        Assert.Equal("Gun now follows its type setting (Wave only).", Set(PowerTarget.Defense, 1, null));
        // With every setting cleared, only the header is left in the file.
        Assert.Equal(PowerFile.Header + "\n", _file.Text);
    }

    [Fact]
    public void Press_says_when_the_setting_was_not_kept()
    {
        _file.WriteFails = true;
        // A failed write still applies the setting and adds the NotSaved note to the message.
        Assert.Equal("Gun set to Always on. " + Texts.NotSaved.En, Set(PowerTarget.Defense, 1, PowerMode.AlwaysOn));
        _file.ReadFails = true;
        Assert.Equal(Texts.Unreadable.En, Set(PowerTarget.Defense, 1, PowerMode.AlwaysOn));
        _slot.Follow(null);
        Assert.Equal(Texts.NoSave.En, Set(PowerTarget.Type, 1, PowerMode.AlwaysOn));
    }
}
