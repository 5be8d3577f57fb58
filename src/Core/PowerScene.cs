using System;
using System.Collections.Generic;

namespace DefenseManager.Core;

/// <summary>
/// One game, in the units the power decision asks about. Built by the game, tested without it.
/// </summary>
public sealed record PowerScene(
    IReadOnlyList<PowerUnit> Defenses,
    bool IsWaveRunning,
    IReadOnlyList<Spot> Zombies,
    int Clock,
    bool IsLocked,
    GameLoad Load)
{
    /// Whether any zombies are at the base. Asked only when a decision needs it, and the answer
    /// holds for the scene. When absent, the zombies in the scene are counted instead.
    public Func<bool>? HasZombies { get; init; }
}

/// <summary>
/// Which game a saved clock belongs to. When this changes, the clocks forget what they measured.
/// </summary>
public readonly record struct GameLoad(long World, long Save);
