/*
 * Stand-in for the toolkit mod (ExiledToolkit), which the plugin depends on: whether a text field
 * has the keyboard, running scripts in the game's web UI, and the panel size setting it binds into
 * a mod's config file. Only what the plugin calls.
 */
using BepInEx.Configuration;
using GameCore.HotUpdate;
using GameCore.HotUpdate.ReduxUI;

namespace ExiledToolkit
{
    public static class Typing
    {
        /// <summary>Whether a text field has the keyboard; the host sets it.</summary>
        public static bool IsActive { get; set; }
    }

    public static class WebUi
    {
        /// <summary>Whether the game's web UI has loaded its page.</summary>
        public static bool IsReady => BaseSingleton<WebUILayer>.IsInstanceCreated && BaseSingleton<WebUILayer>.Instance.IsLoaded;

        /// <summary>Runs a script in the web UI's page; false when there is no page to run it in.</summary>
        public static bool Run(string script) => IsReady && BaseSingleton<WebUILayer>.Instance.RunScript(script);
    }

    public static class PanelSize
    {
        /// <summary>Binds the panel's size, a scale of the toolkit's own size, into the given config file.</summary>
        public static ConfigEntry<float> Bind(ConfigFile config) => config.Bind(
            "Panel",
            "PanelSize",
            1f,
            new ConfigDescription("Size of the mod's panel in the web UI, as a scale of the toolkit's own size, from 0.5 to 2.",
                new AcceptableValueRange<float>(0.5f, 2f)));
    }
}
