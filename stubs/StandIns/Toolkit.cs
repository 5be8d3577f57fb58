/*
 * Stand-in for the toolkit mod (ExiledToolkit), which the plugin depends on: whether a text field
 * has the keyboard, and running scripts in the game's web UI. Only what the plugin calls.
 */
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
}
