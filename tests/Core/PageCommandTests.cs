/*
 * Checks that PageCommand.Parse turns a page message starting with PageCommand.Prefix into a typed
 * command record, and turns anything else into Unknown holding the message as it came. It also
 * checks that SettingChange.Parse clamps numeric settings and snaps them to a step. Cases are
 * compared with Assert.Equal, so they rely on the records' value equality.
 */
using DefenseManager.Core;

namespace DefenseManager.Tests.Core;

public class PageCommandTests
{
    private const string P = PageCommand.Prefix;

    /// <summary>
    /// Mode names match ignoring case and outer spaces, as " alwayson " shows, and "Default" names
    /// GameDefault; "none" clears the mode to null; repair takes a signed id such as -7.
    /// </summary>
    public static TheoryData<string, PageCommand> Commands => new()
    {
        { P + "toggle", new PageCommand.Toggle() },
        { P + "repairrow|3", new PageCommand.RepairRow(3) },
        { P + "repair|-7", new PageCommand.Repair(-7) },
        { P + "remove|42", new PageCommand.Remove(42) },
        { P + "install|A 1|5", new PageCommand.Install("A 1", 5) },
        { P + "power|5|none", new PageCommand.Power(5, null) },
        { P + "power|5| alwayson ", new PageCommand.Power(5, PowerMode.AlwaysOn) },
        { P + "powertype|5|Default", new PageCommand.PowerType(5, PowerMode.GameDefault) },
        { P + "set|fortunlock|1", new PageCommand.Setting(new SettingChange.Unlock(UnlockGroup.Fortifications, true)) },
        { P + "set|windowunlock|0", new PageCommand.Setting(new SettingChange.Unlock(UnlockGroup.Windows, false)) },
        { P + "set|wavework|1", new PageCommand.Setting(new SettingChange.AllowDuringWaves(true)) },
        { P + "set|defaultmode|proximity", new PageCommand.Setting(new SettingChange.DefaultMode(PowerMode.Proximity)) },
    };

    [Theory]
    [MemberData(nameof(Commands))]
    public void Our_messages_parse_to_their_command(string message, PageCommand command) =>
        Assert.Equal(command, PageCommand.Parse(message));

    /// <summary>
    /// Each case is rejected whole: a prefix in another case, a trailing empty field, a capitalised
    /// verb or "None", a row of 0 or one with a plus sign, an empty install name or a count below
    /// 1, a flag other than 1 or 0, an unknown setting or an unparsable number.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("SLMOD|defensemanager|toggle")]
    [InlineData(";dslmod|defensemanager|power|banana|3")]
    [InlineData(P + "toggle|")]
    [InlineData(P + "Toggle")]
    [InlineData(P + "repair|")]
    [InlineData(P + "repairrow|0")]
    [InlineData(P + "repairrow|+3")]
    [InlineData(P + "install||5")]
    [InlineData(P + "install|A1|0")]
    [InlineData(P + "install|A1|-5")]
    [InlineData(P + "power|5|None")]
    [InlineData(P + "power|banana|none")]
    [InlineData(P + "powertype|5")]
    [InlineData(P + "set|wavework|true")]
    [InlineData(P + "set|nosuch|1")]
    [InlineData(P + "set|proximityrange|abc")]
    public void Foreign_or_malformed_messages_are_Unknown_and_kept_as_they_came(string? message) =>
        Assert.Equal(new PageCommand.Unknown(message!), PageCommand.Parse(message!));
}

public class SettingChangeTests
{
    /// <summary>
    /// Returns the number from whichever record Parse gives, or null when the value is rejected;
    /// any other record fails the test.
    /// </summary>
    private static float? Number(string name, string value) => SettingChange.Parse(name, value) switch
    {
        SettingChange.ProximityRange range => range.Meters,
        SettingChange.CrawlerDodge dodge => dodge.Chance,
        SettingChange.ArmoredCrawlerDodge dodge => dodge.Chance,
        SettingChange.AttackRate rate => rate.Rate,
        null => null,
        var other => throw new InvalidOperationException(other.ToString()),
    };

    /// <summary>
    /// Traced: range 0 rises to 1, 250 falls to 100, 12.6 rounds to 13; dodge 0.33 snaps to 0.35
    /// within 0 to 1; rate 1.1 snaps to 1, 1.2 to 1.25. A float overflow or a comma decimal gives
    /// null.
    /// </summary>
    [Theory]
    [InlineData("proximityrange", "0", 1f)]
    [InlineData("proximityrange", "250", 100f)]
    [InlineData("proximityrange", "12.6", 13f)]
    [InlineData("crawlerdodge", "0.33", 0.35f)]
    [InlineData("crawlerdodge", "1.7", 1f)]
    [InlineData("crawlerdodge", "-0.2", 0f)]
    [InlineData("armoredcrawlerdodge", "0.56", 0.55f)]
    [InlineData("attackrate", "0", 0.25f)]
    [InlineData("attackrate", "1.1", 1f)]
    [InlineData("attackrate", "1.2", 1.25f)]
    [InlineData("attackrate", "1e400", null)]
    [InlineData("crawlerdodge", "0,5", null)]
    public void Numbers_are_clamped_and_snapped_to_their_step(string name, string value, float? expected) =>
        Assert.Equal(expected, Number(name, value));
}
