/*
 * Applies a setting at once and again each time one of its config entries takes a new value, from
 * the panel or from anywhere else. An entry raises SettingChanged only when its value changed, so
 * a value that did not change is not applied again.
 */
using BepInEx.Configuration;

namespace DefenseManager.Adapters;

internal static class OptionalLive
{
    /// <summary>
    /// Runs apply now and after every change of the given entries, the ones that apply reads.
    /// </summary>
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        apply();
        foreach (var entry in entries) entry.SettingChanged += (_, _) => apply();
    }
}
