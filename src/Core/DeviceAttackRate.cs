/*
 * Turns a requested attack-rate multiplier into a usable one and divides the game's attack
 * interval by it: rate 2 turns 1.5 seconds into 0.75.
 */
using System;
namespace DefenseManager.Core
{
    public sealed class DeviceAttackRate
    {
        public const float Slowest = 0.25f;
        public const float Fastest = 10f;
        private DeviceAttackRate(float value)
        {
            Value = value;
        }
        public float Value { get; }
        public bool IsGameRate => Value == 1f;
        public static DeviceAttackRate From(float requested)
        {
            var usable = float.IsFinite(requested) && requested > 0f;
            // Non-finite or non-positive requests become 1; others clamp, so 20 becomes 10.
            return new DeviceAttackRate(usable is false ? 1f : Math.Clamp(requested, min: Slowest, max: Fastest));
        }
        public float Interval(float gameSeconds)
            => IsGameRate || float.IsFinite(gameSeconds) is false || gameSeconds <= 0f ? gameSeconds : gameSeconds / Value;
    }
}
