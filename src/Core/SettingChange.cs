/*
 * Turns a setting name and its text value into one typed change record, or null when the name is
 * unknown or the value is rejected. Flags accept only the exact strings "1" and "0". Numbers are
 * parsed with invariant culture, refused if not finite, then clamped and snapped to their step.
 */
using System;
using System.Globalization;

namespace DefenseManager.Core;

/// <summary>
/// The private constructor lets only the nested records derive, so callers switching on a change
/// see a closed set of cases.
/// </summary>
public abstract record SettingChange
{
    public const float RangeMin = 1f;
    public const float RangeMax = 100f;
    public const float DodgeStep = 0.05f;   // 5 percentage points, stored as 0–1
    public const float RateStep = 0.25f;

    private SettingChange()
    {
    }

    public sealed record LayoutControls(bool IsShown) : SettingChange;
    public sealed record DefaultMode(PowerMode Mode) : SettingChange;
    public sealed record ProximityRange(float Meters) : SettingChange;
    public sealed record CrawlerDodge(float Chance) : SettingChange;
    public sealed record ArmoredCrawlerDodge(float Chance) : SettingChange;
    public sealed record AttackRate(float Rate) : SettingChange;
    public sealed record AllowDuringWaves(bool IsAllowed) : SettingChange;

    public sealed record Unlock(UnlockGroup Group, bool IsOn) : SettingChange;

    public static SettingChange? Parse(string name, string value) => name switch
    {
        "layoutcontrols" => value switch { "1" => new LayoutControls(true), "0" => new LayoutControls(false), _ => null },

        "wavework" => value switch { "1" => new AllowDuringWaves(true), "0" => new AllowDuringWaves(false), _ => null },

        "doorunlock" => OnOff(value, on => new Unlock(UnlockGroup.Doors, on)),
        "windowunlock" => OnOff(value, on => new Unlock(UnlockGroup.Windows, on)),
        "fortunlock" => OnOff(value, on => new Unlock(UnlockGroup.Fortifications, on)),

        "defaultmode" => PowerModes.Parse(value) is { } mode ? new DefaultMode(mode) : null,

        "proximityrange" => TryNumber(value, out var meters)
            ? new ProximityRange((float)Math.Round(Math.Clamp(meters, RangeMin, RangeMax)))
            : null,

        "crawlerdodge" => TryNumber(value, out var dodge) ? new CrawlerDodge(Stepped(dodge, DodgeStep, 0f, 1f)) : null,
        "armoredcrawlerdodge" => TryNumber(value, out var armoredDodge)
            ? new ArmoredCrawlerDodge(Stepped(armoredDodge, DodgeStep, 0f, 1f))
            : null,
        "attackrate" => TryNumber(value, out var rate) ? new AttackRate(Stepped(rate, RateStep, RateStep, DeviceAttackRate.Fastest)) : null,

        _ => null,
    };

    private static SettingChange? OnOff(string value, Func<bool, SettingChange> change) => value switch
    {
        "1" => change(true),
        "0" => change(false),
        _ => null,
    };

    /// <summary>
    /// Rejects NaN and infinity, which can come from text such as "1e400", so the clamps below
    /// always receive a finite number.
    /// </summary>
    private static bool TryNumber(string text, out double value) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && double.IsFinite(value);

    /// <summary>
    /// Example for dodge 0.33: 0.33 / 0.05 = 6.6, which rounds to 7, and 7 × 0.05 gives 0.35.
    /// Attack rate clamps to 0.25–10 first, so an input of 0 becomes 0.25. The final round to 2
    /// decimals trims float error left by the multiplication.
    /// </summary>
    private static float Stepped(double value, float step, float min, float max) =>
        (float)Math.Round(Math.Clamp(Math.Round(Math.Clamp(value, min, max) / step, MidpointRounding.AwayFromZero) * step, min, max), 2);
}
