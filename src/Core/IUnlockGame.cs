/*
 * The port through which DayOneUnlocks gives, checks and takes back unlocks.
 */
namespace DefenseManager.Core;

public interface IUnlockGame
{
    bool Has(Grant grant);

    void Give(IReadOnlyList<Grant> grants);

    void Take(Grant grant);

    bool HasEventFired(int eventId);
}
