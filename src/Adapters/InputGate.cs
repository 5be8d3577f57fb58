/*
 * Keeps the game's hotkeys and mouse clicks away from the game while the add-on's panel is open.
 * Apply installs both Harmony patches once. After that, the overlay must call PanelOpened and
 * PanelClosed, which set the shared static state both patches read. The hotkey gate stays shut
 * through the frame after closing, so the key that closed the panel is not also handled by the
 * game.
 */
using System;
using HarmonyLib;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Show;
using GameCore.HotUpdate.ReduxUI;
using UnityEngine;


namespace DefenseManager.Adapters
{
    // The game's hotkeys and mouse clicks have no public event seam, so reaching them means Harmony.
    // Two gates, both owned by the overlay and both skipped while the panel is closed:
    //
    //   - hotkeys: a prefix stops HotKeyManager.Update from entering its body
    //   - mouse: WebUILayer.ValidateRaycast() answers true while the panel is open
    internal static class InputGate
    {
        private static bool _isPanelOpen;
        private static bool _hasRoutedAClick;
        private static int _blockedThroughFrame = -1;
        private static Action<string> _log = _ => { };

        /// <summary>
        /// Each patch is tried separately, so one that fails to hook leaves the other in place.
        /// </summary>
        public static void Apply(Harmony harmony, Action<string> log)
        {
            _log = log;
            // Unpatched, the hotkey gate and the click grab silently do nothing, so each patch says
            // what is now gated or will not be.
            Patch(harmony, typeof(HotKeyManager), nameof(HotKeyManager.Update), nameof(SkipWhileBlocked),
                done: "hotkeys are blocked while the panel is open",
                consequence: "keys pressed over the panel will also reach the game");
            Patch(harmony, typeof(WebUILayer), nameof(WebUILayer.ValidateRaycast), null, nameof(RouteClicksToPanel),
                done: "clicks go to the panel while it is open",
                consequence: "clicks on the panel may fall through to the game");
        }

        public static void PanelOpened() => _isPanelOpen = true;

        public static void PanelClosed()
        {
            _isPanelOpen = false;
            // Example: closing on frame 100 sets 101, so HotKeyManager.Update is skipped on frames
            // 100 and 101 and runs again on 102.
            _blockedThroughFrame = Time.frameCount + 1;
        }

        private static void Patch(Harmony harmony, Type type, string method, string prefix = null, string postfix = null, string done = "", string consequence = "")
        {
            try
            {
                harmony.Patch(AccessTools.Method(type, method),
                              prefix == null ? null : new HarmonyMethod(typeof(InputGate), prefix),
                              postfix == null ? null : new HarmonyMethod(typeof(InputGate), postfix));
                _log(done);
            }
            catch (Exception ex) { _log($"could not hook {type.Name}.{method}, {consequence}: {ex.Message}"); }
        }

        // Blocks while the panel is open and through the frame after it closes.
        private static bool SkipWhileBlocked()
        {
            // Returning false makes Harmony skip the original Update. The marker is cleared once
            // the blocked frame has passed, so later frames cost one comparison.
            if (_isPanelOpen) return false;
            if (_blockedThroughFrame < 0) return true;
            if (Time.frameCount <= _blockedThroughFrame) return false;
            _blockedThroughFrame = -1;
            return true;
        }

        // Claims the raycast for the panel while it is open.
        private static void RouteClicksToPanel(ref bool __result)
        {
            // Only a false answer is flipped to true, and only while the panel is open; the first
            // such click is logged.
            if (!_isPanelOpen || __result) return;
            __result = true;
            if (!_hasRoutedAClick) _log("first click routed to the panel");
            _hasRoutedAClick = true;
        }
    }
}
