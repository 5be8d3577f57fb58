/*
 * Orders defenses into a walking route by repeatedly taking the candidate nearest the last stop
 * kept. The caller's callback decides which candidates join the route.
 */
using System;
using System.Collections.Generic;

namespace DefenseManager.Core;

/// <summary>
/// The order a player walks a set of defenses in: nearest first.
/// </summary>
public static class WalkOrder
{
    /// <summary>
    /// Visits every stop, nearest the last stop reached first.
    ///
    /// <paramref name="tryVisit"/> tries to reserve one stop: return true if
    /// it stays a stop, false if not, and <see cref="Visit"/> keeps going with
    /// the next-nearest candidate from the same position. Only a stop that
    /// was kept moves the position the next one is measured from.
    ///
    /// Ties go to the lower id.
    /// </summary>
    public static IReadOnlyList<Defense> Visit(Spot start, IEnumerable<Defense> stops, Func<Defense, bool> tryVisit)
    {
        // The stops are copied into a new list before any are removed. Each candidate is removed
        // before tryVisit sees it, so it is offered once, and a refused one never returns. Each
        // pass scans everything that remains.
        List<Defense> remaining = new(stops);
        List<Defense> visited = [];
        Spot at = start;

        while (remaining.Count > 0)
        {
            int nearest = NearestIndex(at, remaining);
            Defense next = remaining[nearest];
            remaining.RemoveAt(nearest);

            if (tryVisit(next))
            {
                visited.Add(next);
                // Only a kept stop moves the position. After a refusal, the next candidate is
                // measured from the same spot.
                at = next.Position;
            }
        }

        return visited;
    }

    /// <summary>
    /// This expects a non-empty list, which Visit guarantees by calling it only while stops remain.
    /// </summary>
    private static int NearestIndex(Spot from, IReadOnlyList<Defense> stops)
    {
        int best = 0;
        for (int i = 1; i < stops.Count; i++)
        {
            if (IsCloser(from, stops[i], stops[best]))
            {
                best = i;
            }
        }

        return best;
    }

    private static bool IsCloser(Spot from, Defense candidate, Defense best)
    {
        double candidateDistance = from.DistanceSquaredTo(candidate.Position);
        double bestDistance = from.DistanceSquaredTo(best.Position);

        // Ties go by id, not by list order. Two stops at the same distance with ids 3 and 8 always
        // give 3 first.
        return candidateDistance < bestDistance
            || (candidateDistance == bestDistance && candidate.Id < best.Id);
    }
}
