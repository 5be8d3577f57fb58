/*
 * Names the groups of day-one unlocks, each switched on its own.
 */
namespace DefenseManager.Core;

public enum UnlockGroup
{
    Doors,
    Windows,
    Fortifications,
}
