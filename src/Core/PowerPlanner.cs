/*
 * Decides, with no state of its own, whether one defense's power should be on. Need maps a mode
 * and four yes-or-no facts to a PowerNeed. IsNear and IsHeld compute the proximity facts from
 * zombie spots and the saved clock, and PowerControl feeds both results into Need.
 */
using System;
using System.Collections.Generic;

namespace DefenseManager.Core;

/// <summary>
/// What a unit needs, in one tick. Pure.
///
/// The clock is the saved game's tick counter, in seconds.
/// </summary>
public static class PowerPlanner
{
    /// A zombie in range holds a defense on for this long.
    public const int HoldSeconds = 600;

    /// Whether the game is managing a unit's power. A machine that is broken, uses no power, or
    /// cannot run is left alone.
    public static bool IsManaged(bool isElectrical, bool isBroken, bool isOperational)
        => isElectrical && !isBroken && isOperational;

    /// What the power is needed for, or a need without a state when it is left to the game.
    public static PowerNeed Need(PowerMode mode, bool isWaveRunning, bool areZombiesAtBase,
                                 bool isZombieNear, bool isHeld)
    {
        // Each mode reads only its own facts: WaveOnly ignores the proximity flags and Proximity
        // ignores the wave, so false may be passed for facts a mode never reads.
        switch (mode)
        {
            case PowerMode.AlwaysOn:
                return new PowerNeed(true, "always on");

            case PowerMode.WaveOnly:
                if (isWaveRunning) return new PowerNeed(true, "a wave is running");
                if (areZombiesAtBase) return new PowerNeed(true, "zombies are at the base");
                return new PowerNeed(false, "no wave is running and no zombies are at the base");

            case PowerMode.Proximity:
                // A zombie in range is checked before the hold, so the reason names the current
                // cause; the hold only keeps power on after zombies leave.
                if (isZombieNear) return new PowerNeed(true, "a zombie is in range");
                if (isHeld) return new PowerNeed(true, "a zombie was in range less than 10 game minutes ago");
                return new PowerNeed(false, "no zombie in range for 10 game minutes");

            case PowerMode.GameDefault:
                return new PowerNeed(null, "left to the game");

            default:
                throw new ArgumentOutOfRangeException(nameof(mode), mode, "unknown power mode");
        }
    }

    /// Whether a zombie is within range of a defense, measured on the two ground axes.
    public static bool IsNear(Spot defense, IReadOnlyList<Spot> zombies, double range)
    {
        for (var i = 0; i < zombies.Count; i++)
        {
            var zombie = zombies[i];

            // Compares squared distances, so no square root is taken, and height is ignored.
            // Example: range 10 with a zombie at dx 6, dz 8 gives 36 + 64 = 100 <= 100, so it
            // counts as near.
            if (Square(zombie.X - defense.X) + Square(zombie.Z - defense.Z) <= range * range)
                return true;
        }

        return false;
    }

    /// Whether the last time a zombie was near is still within the hold time. Anything that
    /// cannot be read as such is not: a hold that never lets go is a defense that never turns off.
    public static bool IsHeld(int? lastNearAt, int clock)
        => lastNearAt is { } at && clock >= at && clock - at < HoldSeconds;

    private static double Square(double value) => value * value;
}
