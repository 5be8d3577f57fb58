/*
 * Brings managed defenses' power into line with their modes, one pass per Run. Run reads a scene,
 * drops its memory when the game load changes, and stops on a locked base. Otherwise it hands each
 * managed defense to Settle, which asks PowerPlanner for the need and calls the game only when the
 * state differs. Last-near clocks and refused switches persist between runs.
 */
using System;
using System.Collections.Generic;

namespace DefenseManager.Core;

/// <summary>
/// Keeps each managed defense's power in line with what its mode asks for.
/// </summary>
public sealed class PowerControl
{
    /// <summary>
    /// Keyed by unit Id; holds the clock of the last tick a zombie was in range, which IsHeld turns
    /// into the hold.
    /// </summary>
    private readonly Dictionary<long, int> _lastNearAt = new();
    /// <summary>
    /// Ids whose last switch was refused; a refusal is reported only when its Id is first added.
    /// </summary>
    private readonly HashSet<long> _failing = new();

    private GameLoad? _load;
    private bool? _hasZombies;

    /// Forgets when zombies were last near and which switches failed, as for a new game.
    public void Forget()
    {
        _lastNearAt.Clear();
        _failing.Clear();
    }

    /// True when the caps stopped this run with switches still to make.
    public bool IsUnfinished { get; private set; }

    /// Settles every managed defense's power, making at most maxSwitches switches per run, with
    /// IsUnfinished saying whether there was more to do. A switch the game refuses is reported
    /// once and retried until it takes. A locked base stops entirely.
    public IReadOnlyList<PowerSwitch> Run(IPowerGame game, PowerPolicy policy, double range,
                                          int maxSwitches = int.MaxValue)
    {
        IsUnfinished = false;
        _hasZombies = null;
        var scene = game.ReadPower();

        if (scene is null) return Array.Empty<PowerSwitch>();

        // Runs before the lock check, so a newly loaded game clears old memory even while locked.
        Follow(scene.Load);

        if (scene.IsLocked) return Array.Empty<PowerSwitch>();

        List<PowerSwitch>? results = null;
        var switched = 0;

        for (int i = 0, n = scene.Defenses.Count; i < n; i++)
        {
            var unit = scene.Defenses[i];

            if (!unit.IsManaged) continue;

            var result = Settle(game, scene, unit, policy.ModeOf(unit.Key), range);
            if (result is null) continue;
            (results ??= new List<PowerSwitch>()).Add(result);
            // Only accepted switches count toward the cap, and reaching it on the last defense
            // leaves IsUnfinished false.
            if (result.IsDone && ++switched >= maxSwitches && i < n - 1)
            {
                IsUnfinished = true;
                break;
            }
        }

        return (IReadOnlyList<PowerSwitch>?)results ?? Array.Empty<PowerSwitch>();
    }

    private void Follow(GameLoad load)
    {
        if (_load != load) Forget();
        _load = load;
    }

    private PowerSwitch? Settle(IPowerGame game, PowerScene scene, PowerUnit unit,
                                PowerMode mode, double range)
    {
        var isProximity = mode == PowerMode.Proximity;
        var isZombieNear = isProximity && PowerPlanner.IsNear(unit.Position, scene.Zombies, range);

        if (isZombieNear) _lastNearAt[unit.Id] = scene.Clock;

        int? lastNearAt = isProximity && _lastNearAt.TryGetValue(unit.Id, out var at) ? at : null;
        // Zombies at the base only matter to a wave-only defense while no wave is running, so
        // only then is the game asked.
        var areZombiesAtBase = mode == PowerMode.WaveOnly && !scene.IsWaveRunning && HasZombies(scene);
        var need = PowerPlanner.Need(mode, scene.IsWaveRunning, areZombiesAtBase, isZombieNear,
                                     PowerPlanner.IsHeld(lastNearAt, scene.Clock));

        // Clearing the failure mark here means a later refusal is reported again.
        if (need.IsOn is not { } wanted || wanted == unit.IsOn)
        {
            _failing.Remove(unit.Id);
            return null;
        }

        var done = game.TrySwitch(unit.Id, wanted) == wanted;
        var isFirstRefusal = !done && _failing.Add(unit.Id);

        if (done) _failing.Remove(unit.Id);

        if (!done && !isFirstRefusal) return null;

        return new PowerSwitch(unit, wanted, PowerModes.Label(mode, false) + ", " + need.Reason, done);
    }

    /// <summary>
    /// Evaluated at most once per Run; without a callback, any zombie in the scene counts as at the
    /// base.
    /// </summary>
    private bool HasZombies(PowerScene scene) =>
        _hasZombies ?? (_hasZombies = scene.HasZombies?.Invoke() ?? scene.Zombies.Count > 0).Value;
}
