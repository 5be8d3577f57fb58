/*
 * The port through which DefenseRun reads the base and queues, starts and installs work.
 */
namespace DefenseManager.Core;

public interface IDefenseGame
{
    /// <summary>One survey of the base, or why there is none.</summary>
    DefenseRead Read();

    /// <summary>Adds one job to the line without starting it; false when the game refused it.</summary>
    bool TryQueue(Job job, long defenseId);

    /// <summary>Starts the line of queued jobs; false when the game would not.</summary>
    bool TryStart();

    /// <summary>The id of the bag taken out of the bank, -1 when no yard spot is free, 0 when none came.</summary>
    long TakeOutOfBank(int configId);

    /// <summary>Places a packed defense on a square; false when the game refused it.</summary>
    bool TryInstall(long bagId, string square);
}
