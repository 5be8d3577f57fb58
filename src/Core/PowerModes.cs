/*
 * Maps power modes to localized labels and to the names stored in the settings file, and parses
 * those names back.
 */
namespace DefenseManager.Core;

public static class PowerModes
{
    private static readonly PowerMode[] All =
    [
        PowerMode.AlwaysOn,
        PowerMode.WaveOnly,
        PowerMode.Proximity,
        PowerMode.GameDefault,
    ];

    public static readonly string[] ConfigNames = [ConfigName(PowerMode.WaveOnly), ConfigName(PowerMode.AlwaysOn),
        ConfigName(PowerMode.Proximity), ConfigName(PowerMode.GameDefault)];

    public static string Label(PowerMode mode, bool isChinese = false)
    {
        return mode switch
        {
            PowerMode.AlwaysOn => Texts.AlwaysOn.Pick(isChinese),
            PowerMode.WaveOnly => Texts.WaveOnly.Pick(isChinese),
            PowerMode.Proximity => Texts.Proximity.Pick(isChinese),
            PowerMode.GameDefault => Texts.GameDefault.Pick(isChinese),
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "unknown power mode"),
        };
    }

    /// <summary>
    /// PowerFile writes these names, so renaming one leaves existing lines for that mode
    /// unparseable; GameDefault is stored as "Default".
    /// </summary>
    public static string ConfigName(PowerMode mode)
    {
        return mode switch
        {
            PowerMode.AlwaysOn => "AlwaysOn",
            PowerMode.WaveOnly => "WaveOnly",
            PowerMode.Proximity => "Proximity",
            PowerMode.GameDefault => "Default",
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "unknown power mode"),
        };
    }

    /// <summary>
    /// Matching ignores case and surrounding spaces, so " alwayson " gives AlwaysOn, while null,
    /// empty or any other name gives null.
    /// </summary>
    public static PowerMode? Parse(string? name)
    {
        var trimmed = name?.Trim();
        return (from mode in All where string.Equals(ConfigName(mode), trimmed, StringComparison.OrdinalIgnoreCase) select (PowerMode?)mode).FirstOrDefault();
    }
}
