/*
 * Gives the seconds elapsed on a stopwatch started with the type's static fields, as a float, so
 * its timing is kept apart from the game's own clock.
 */
using System.Diagnostics;

namespace DefenseManager.Adapters
{
    /// <summary>
    /// The seconds the manager times itself by, from the runtime's own stopwatch rather than the
    /// game's clock.
    /// </summary>
    internal static class Clock
    {
        private static readonly Stopwatch Watch = Stopwatch.StartNew();

        /// <summary>The seconds since the manager was loaded.</summary>
        public static float Now() => (float)Watch.Elapsed.TotalSeconds;
    }
}
