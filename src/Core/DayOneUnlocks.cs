/*
 * Matches the defence-unlock catalogue to the settings. Entries wanted by any switched-on group
 * are given if absent, and entries the mod gave for groups now off are taken back. Each gift is
 * recorded as a marker tag, so removal touches only what the mod gave. Before removing, it checks
 * the events and tags through which the game grants the entry, and keeps the entry if any of them
 * is present. Run returns one readable line per outcome.
 */
using System;
using System.Collections.Generic;

namespace DefenseManager.Core;

public static class DayOneUnlocks
{
    private const string WorkDeskBook = "WorkDeskBook";

    /// <summary>
    /// Joined into the sources of the WorkDeskBook recipes, so these events also count as the game
    /// having given them.
    /// </summary>
    private static readonly int[] ManualEvents = { 40031, 52031, 62031 };

    private static readonly int[] DoorRepairEvents = { 40411, 51501, 62411 };

    private static readonly int[] DoorReinforceEvents = { 40412, 51510, 62412, 40414, 51511, 62414 };

    private static readonly int[] WindowRepairEvents = { 40633, 52633, 62633 };

    private static readonly int[] WindowRecipeEvents = { 40634, 52634, 62634 };

    private static readonly int[] FortificationEvents = { 40415, 51505, 62415 };

    /// <summary>
    /// The whole catalogue, used both to give the entries and to take them back.
    /// </summary>
    public static IReadOnlyList<UnlockGrant> All { get; } = new UnlockGrant[]
    {
        new UnlockGrant(new Grant.Tag("FixDoorAdv"), new UnlockGroup[] { UnlockGroup.Doors },
            DoorRepairEvents, Array.Empty<string>()),
        new UnlockGrant(new Grant.Tag("UpgradeDoorAdv"), new UnlockGroup[] { UnlockGroup.Doors },
            DoorReinforceEvents, Array.Empty<string>()),

        new UnlockGrant(new Grant.Recipe(100), new UnlockGroup[] { UnlockGroup.Doors },
            Join(DoorRepairEvents, ManualEvents), new[] { WorkDeskBook }),
        new UnlockGrant(new Grant.Recipe(110), new UnlockGroup[] { UnlockGroup.Doors, UnlockGroup.Windows },
            Join(DoorReinforceEvents, ManualEvents), new[] { WorkDeskBook }),

        new UnlockGrant(new Grant.Tag("FixWindowAdv"), new UnlockGroup[] { UnlockGroup.Windows },
            WindowRepairEvents, Array.Empty<string>()),
        new UnlockGrant(new Grant.Recipe(101), new UnlockGroup[] { UnlockGroup.Windows },
            Join(WindowRecipeEvents, ManualEvents), new[] { WorkDeskBook }),

        new UnlockGrant(new Grant.Tag("UpgradeDoorAdv2"), new UnlockGroup[] { UnlockGroup.Fortifications },
            FortificationEvents, Array.Empty<string>()),
        new UnlockGrant(new Grant.CraftUnlock(313), new UnlockGroup[] { UnlockGroup.Fortifications },
            FortificationEvents, Array.Empty<string>()),
        new UnlockGrant(new Grant.Recipe(313), new UnlockGroup[] { UnlockGroup.Fortifications },
            FortificationEvents, Array.Empty<string>())
    };

    /// <summary>
    /// Gives what the chosen groups want and takes back what this mod gave for groups no longer
    /// chosen. Never takes away what the game gave itself.
    /// </summary>
    public static IReadOnlyList<string> Run(IUnlockGame game, UnlockSettings settings,
        IReadOnlyList<UnlockGrant> grants = null)
    {
        // A null list means the full catalogue; a caller may pass a subset.
        grants ??= All;

        var lines = new List<string>();
        var missing = new List<UnlockGrant>();
        // Entries already held are never marked, so one the game gave first is never taken back
        // later.
        foreach (var entry in grants)
        {
            if (IsWanted(entry, settings) && !game.Has(entry.Grant))
            {
                missing.Add(entry);
            }
        }

        if (missing.Count > 0)
        {
            Give(game, missing, lines);
        }

        foreach (var entry in grants)
        {
            // Skips entries still wanted or never marked; Recipe(110) stays while either Doors or
            // Windows is on.
            if (IsWanted(entry, settings) || !game.Has(entry.Grant.Marker))
            {
                continue;
            }

            if (GameGave(game, entry))
            {
                lines.Add("kept " + entry.Grant.Key + ": the game gave it too");
            }
            else
            {
                game.Take(entry.Grant);
                lines.Add("took back " + entry.Grant.Key);
            }

            // The marker is dropped on both paths, so a kept entry is left to the game on later
            // runs.
            game.Take(entry.Grant.Marker);
        }

        return lines;
    }

    private static void Give(IUnlockGame game, List<UnlockGrant> missing, List<string> lines)
    {
        var crafts = new List<Grant>();
        var rest = new List<Grant>();
        var marked = new List<Grant>();
        foreach (var entry in missing)
        {
            if (entry.Grant is Grant.CraftUnlock)
            {
                crafts.Add(entry.Grant);
            }
        }

        // Craft unlocks go first, in their own call.
        if (crafts.Count > 0)
        {
            game.Give(crafts);
        }

        foreach (var entry in missing)
        {
            // Has is checked again, so anything that arrived with the craft unlocks is not given
            // twice.
            if (entry.Grant is not Grant.CraftUnlock && !game.Has(entry.Grant))
            {
                rest.Add(entry.Grant);
            }
        }

        if (rest.Count > 0)
        {
            game.Give(rest);
        }

        foreach (var entry in missing)
        {
            var grant = entry.Grant;
            // A failed entry is reported and gets no marker, so the next run tries it again.
            if (!game.Has(grant))
            {
                lines.Add("could not give " + grant.Key);
                continue;
            }

            marked.Add(grant.Marker);
            lines.Add("gave " + grant.Key);
        }

        // Remembered only once the entry is confirmed in hand
        if (marked.Count > 0)
        {
            game.Give(marked);
        }
    }

    private static bool IsWanted(UnlockGrant grant, UnlockSettings settings)
    {
        // One switched-on group is enough; an empty group list means never wanted.
        foreach (var group in grant.Groups)
        {
            if (settings.IsOn(group))
            {
                return true;
            }
        }

        return false;
    }

    private static bool GameGave(IUnlockGame game, UnlockGrant grant)
    {
        // True if any source event fired or any source tag is held; empty sources mean false.
        foreach (var id in grant.SourceEvents)
        {
            if (game.HasEventFired(id))
            {
                return true;
            }
        }

        foreach (var name in grant.SourceTags)
        {
            if (game.Has(new Grant.Tag(name)))
            {
                return true;
            }
        }

        return false;
    }

    private static int[] Join(int[] first, int[] second)
    {
        // Keeps order: first's elements, then second's, so 3 + 3 ids give 6.
        var result = new int[first.Length + second.Length];
        first.CopyTo(result, 0);
        second.CopyTo(result, first.Length);
        return result;
    }
}
