/*
 * Names what starting the mod's line of work does to the actions the player queued.
 */
namespace DefenseManager.Core;

public enum QueueOnStart
{
    /// <summary>The player has nothing queued, so the work starts at once.</summary>
    StartsAtOnce,

    /// <summary>The work waits behind the player's own queued actions.</summary>
    AppendsBehindPlayerActions,

    /// <summary>Starting would throw away the player's own queued actions.</summary>
    ReplacesPlayerActions,
}
