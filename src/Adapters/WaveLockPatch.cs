/*
 * Lifts the game's wave lock on the player's work while "Work during waves" is on. The game asks
 * TowerWaveManager.IsWaveOperationLocked before the player repairs, removes, installs or moves a
 * defense; robot repairs and expeditions wait on the wave itself, so they keep waiting. Use sets
 * the switch that both the Harmony prefix and GameDefenses read.
 */
using DefenseManager.Core;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace DefenseManager.Adapters;

internal static class WaveLockPatch
{
    private static Action<string> _log = _ => { };

    /// <summary>Whether the player may work on defenses while a wave is on.</summary>
    public static bool AllowsWaves { get; private set; }

    public static void Apply(Harmony harmony, Action<string> log)
    {
        _log = log;
        try
        {
            harmony.Patch(AccessTools.Method(typeof(TowerWaveManager), nameof(TowerWaveManager.IsWaveOperationLocked)),
                prefix: new HarmonyMethod(typeof(WaveLockPatch), nameof(LiftWhileAllowed)));
            log("hooked the wave lock on defense work");
        }
        catch (Exception ex)
        {
            log($"{HookFailure.Prefix} TowerWaveManager.IsWaveOperationLocked, defenses stay locked during waves: {ex.Message}");
        }
    }

    public static void Use(bool allowsWaves)
    {
        AllowsWaves = allowsWaves;
        _log($"work during waves {(allowsWaves ? "allowed" : "locked")}");
    }

    // Returning false skips the game's check and answers "not locked".
    private static bool LiftWhileAllowed(ref bool __result)
    {
        if (!AllowsWaves) return true;
        __result = false;
        return false;
    }
}
