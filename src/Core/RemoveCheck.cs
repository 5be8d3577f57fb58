/*
 * Decides whether a defense may be removed, checking a queued removal before a queued repair, so a
 * defense with both gives AlreadyQueued.
 */
namespace DefenseManager.Core;

public abstract record RemoveVerdict
{
    /// <summary>
    /// The private constructor limits verdicts to the three nested records.
    /// </summary>
    private RemoveVerdict()
    {
    }

    public sealed record Allowed : RemoveVerdict;
    public sealed record AlreadyQueued : RemoveVerdict;
    public sealed record QueuedForRepair : RemoveVerdict;
}

public static class RemoveCheck
{
    public static RemoveVerdict Judge(Defense defense)
    {
        if (defense.IsRemovalQueued)
            return new RemoveVerdict.AlreadyQueued();
        if (defense.IsRepairQueued)
            return new RemoveVerdict.QueuedForRepair();
        return new RemoveVerdict.Allowed();
    }
}
