/*
 * Binds the toolkit's panel size setting into this mod's config file, where the installed toolkit
 * offers one. Older toolkits have none, so the setting is looked up by reflection and left out when
 * it is missing.
 */
using System.Reflection;
using BepInEx.Configuration;
using ExiledToolkit;

namespace DefenseManager.Adapters;

internal static class OptionalUiSize
{
    private const string ApiType = "ExiledToolkit.PanelSize";

    public static void Bind(ConfigFile config)
    {
        try
        {
            typeof(Typing).Assembly.GetType(ApiType)
                ?.GetMethod("Bind", BindingFlags.Public | BindingFlags.Static, [typeof(ConfigFile)])
                ?.Invoke(null, [config]);
        }
        catch (Exception)
        {
            // A size setting that cannot be bound leaves the panel at the toolkit's own size
        }
    }
}
