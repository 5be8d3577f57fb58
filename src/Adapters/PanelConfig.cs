/*
 * Holds the mod's config entries and reads each setting from its entry when asked, so the panel,
 * the sessions and the config file always share one stored value. Apply stores a change from the
 * panel's Settings tab in its entry, which saves it to the config file; the entry's live watch
 * (OptionalLive) then pushes it through the matching apply delegate. The attack rate is read once
 * at start, so a change to it waits for the next start.
 */
using BepInEx.Configuration;
using DefenseManager.Core;
using UnityEngine;

namespace DefenseManager.Adapters;

internal sealed class PanelConfig(
    ConfigEntry<KeyCode> panelKey,
    ConfigEntry<bool> layoutControls,
    ConfigEntry<string> defaultMode,
    ConfigEntry<float> proximityRange,
    ConfigEntry<float> crawlerDodge,
    ConfigEntry<float> armoredCrawlerDodge,
    ConfigEntry<float> attackRate,
    ConfigEntry<bool> allowDuringWaves,
    ConfigEntry<bool> doors,
    ConfigEntry<bool> windows,
    ConfigEntry<bool> fortifications)
{
    public KeyCode PanelKey => panelKey.Value;
    public bool LayoutControls => layoutControls.Value;

    /// <summary>The entry only holds one of PowerModes.ConfigNames, so the fallback is its default.</summary>
    public PowerMode DefaultMode => PowerModes.Parse(defaultMode.Value) ?? PowerMode.WaveOnly;

    public float ProximityRange => proximityRange.Value;
    public CrawlerDodge Dodge => new(crawlerDodge.Value, armoredCrawlerDodge.Value);
    public bool AllowDuringWaves => allowDuringWaves.Value;
    public UnlockSettings Unlocks => new(doors.Value, windows.Value, fortifications.Value);

    public Action ApplyControls { get; set; } = () => { };
    public Action ApplyPower { get; set; } = () => { };
    public Action ApplyDodge { get; set; } = () => { };
    public Action ApplyWaveWork { get; set; } = () => { };
    public Action ApplyUnlocks { get; set; } = () => { };

    /// <summary>The settings the panel's Settings tab shows, with the panel key's name.</summary>
    public PanelSettings Read(string keyName) => new(keyName, LayoutControls, DefaultMode, ProximityRange,
        crawlerDodge.Value, armoredCrawlerDodge.Value, attackRate.Value, AllowDuringWaves,
        doors.Value, windows.Value, fortifications.Value);

    /// <summary>Stores one change and says so in the game's language.</summary>
    public string Apply(SettingChange change, bool isChinese)
    {
        switch (change)
        {
            case SettingChange.LayoutControls shown: layoutControls.Value = shown.IsShown; break;
            case SettingChange.DefaultMode mode: defaultMode.Value = PowerModes.ConfigName(mode.Mode); break;
            case SettingChange.ProximityRange range: proximityRange.Value = range.Meters; break;
            case SettingChange.CrawlerDodge dodge: crawlerDodge.Value = dodge.Chance; break;
            case SettingChange.ArmoredCrawlerDodge dodge: armoredCrawlerDodge.Value = dodge.Chance; break;
            case SettingChange.AllowDuringWaves waves: allowDuringWaves.Value = waves.IsAllowed; break;
            case SettingChange.Unlock unlock: UnlockEntry(unlock.Group).Value = unlock.IsOn; break;
            case SettingChange.AttackRate rate:
                attackRate.Value = rate.Rate;
                return Texts.SavedAtRestart.Pick(isChinese);
            default: throw new ArgumentOutOfRangeException(nameof(change), change, "unknown setting");
        }
        return Texts.Saved.Pick(isChinese);
    }

    private ConfigEntry<bool> UnlockEntry(UnlockGroup group) => group switch
    {
        UnlockGroup.Doors => doors,
        UnlockGroup.Windows => windows,
        UnlockGroup.Fortifications => fortifications,
        _ => throw new ArgumentOutOfRangeException(nameof(group), group, "unknown unlock group"),
    };
}
