/*
 * Recognises yard spot node names as a fixed prefix followed only by digits, and merges packages
 * placed in the yard with those in the bank. Gather groups yard instances and counts bank entries
 * per id, then calls describe for each id in ascending order and drops the ids it rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DefenseManager.Core;

/// <summary>
/// Which nodes are yard spots, and the stock of packages: those out in the
/// yard and those banked.
/// </summary>
public static class PackageSpots
{
    private const string Prefix = "HomePackage";

    /// <summary>
    /// The yard's nodes: the prefix, then the spot's number, and nothing
    /// that is not a digit. The prefix alone is not a spot, and neither is
    /// a name with letters after the number.
    /// </summary>
    public static bool IsYardSpot(string node) =>
        node != null
        && node.Length > Prefix.Length
        && node.StartsWith(Prefix, StringComparison.Ordinal)
        && node.Skip(Prefix.Length).All(character => character is >= '0' and <= '9');

    /// <summary>
    /// One package per id found in the yard or the bank, in ascending order.
    ///
    /// <paramref name="describe"/> supplies a name and a spot for each id, or
    /// returns null to leave that id out.
    /// </summary>
    public static List<DefensePackage> Gather(
        IEnumerable<(int Id, long Instance)> yard, IEnumerable<int> banked,
        Func<int, (string Name, string Spot)?> describe)
    {
        // Counted from ids, so an id seen twice counts twice.
        var inYard = new Dictionary<int, List<long>>();
        foreach (var (id, instance) in yard)
        {
            // A new id gets its list the first time it appears, and repeated yard entries for that
            // id all go into the same list.
            if (!inYard.TryGetValue(id, out var instances)) inYard[id] = instances = new List<long>();
            instances.Add(instance);
        }

        var stored = new Dictionary<int, int>();
        // Each bank occurrence adds one, so an id banked three times has a stored count of 3.
        foreach (var id in banked) stored[id] = stored.GetValueOrDefault(id) + 1;

        var packages = new List<DefensePackage>();
        // Takes ids from either source, each once, smallest first.
        foreach (var id in inYard.Keys.Concat(stored.Keys).Distinct().OrderBy(id => id))
        {
            // An id rejected by describe is left out entirely, even if it has instances or stock.
            if (describe(id) is not { } described) continue;
            var (name, spot) = described;
            // An id that is only banked gets an empty instance list, and one only in the yard gets
            // a stored count of 0.
            packages.Add(new DefensePackage(
                id, name, spot,
                inYard.TryGetValue(id, out var instances) ? instances : new List<long>(),
                stored.GetValueOrDefault(id)));
        }
        return packages;
    }
}
