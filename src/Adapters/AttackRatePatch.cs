/*
 * Scales a tower device's attack, current and wreck intervals once, just after the game's OnInit,
 * by the rate given to Apply. Apply stores the rate and the log in static fields that the Harmony
 * postfix Shorten reads, so it has to run before devices initialise. A rate equal to the game's
 * installs no patch. A failed hook leaves the game as it was, and the first failure inside Shorten
 * turns the postfix into a no-op for the rest of the session.
 */
using System;
using DefenseManager.Core;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace DefenseManager.Adapters
{
    /// <summary>
    /// Patches TowerDeviceComponent.OnInit so that the attack, current and wreck intervals a device
    /// starts with are scaled by the requested rate, instead of the ones the game gave it.
    /// </summary>
    internal static class AttackRatePatch
    {
        private static DeviceAttackRate _rate = DeviceAttackRate.From(1f);
        private static Action<string> _log = _ => { };
        /// <summary>
        /// Set once and never cleared, so a single failure stops all later scaling and is logged
        /// only once.
        /// </summary>
        private static bool _hasFailed;

        public static void Apply(Harmony harmony, DeviceAttackRate rate, Action<string> log)
        {
            _rate = rate;
            _log = log;

            if (rate.IsGameRate)
            {
                log("device attack rate left at the game's");
                return;
            }

            try
            {
                var patched = AccessTools.Method(typeof(TowerDeviceComponent), "OnInit");

                harmony.Patch(patched,
                    postfix: new HarmonyMethod(typeof(AttackRatePatch), nameof(Shorten)));
                log($"device attack rate x{rate.Value:0.##}");
            }
            catch (Exception e)
            {
                log("could not hook TowerDeviceComponent.OnInit, devices strike at the game's rate: " + e.Message);
            }
        }

        /// <summary>
        /// Harmony passes the device whose OnInit has just run; each interval is replaced by what
        /// _rate.Interval makes of the value the game set.
        /// </summary>
        private static void Shorten(TowerDeviceComponent __instance)
        {
            if (_hasFailed || __instance == null)
                return;

            try
            {
                __instance._AttackIntervalSeconds_k__BackingField =
                    _rate.Interval(__instance._AttackIntervalSeconds_k__BackingField);
                __instance._CurrentIntervalSeconds_k__BackingField =
                    _rate.Interval(__instance._CurrentIntervalSeconds_k__BackingField);
                __instance._WreckIntervalSeconds_k__BackingField =
                    _rate.Interval(__instance._WreckIntervalSeconds_k__BackingField);
            }
            catch (Exception e)
            {
                _hasFailed = true;
                _log("could not change a device's attack rate, devices strike at the game's rate: " + e.Message);
            }
        }
    }
}
