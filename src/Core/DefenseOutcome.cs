/*
 * Models each request result as a sealed record nested in one abstract base, so callers
 * pattern-match on the case and read its positional fields.
 */
namespace DefenseManager.Core;

public abstract record DefenseOutcome
{
    /// <summary>
    /// The private constructor lets only the records nested here derive from the base, so a switch
    /// over these cases covers every possible outcome.
    /// </summary>
    private DefenseOutcome() { }

    /// <summary>
    /// Parameterless cases carry no data, yet as records they still compare equal by value, so any
    /// two NoGame instances are equal.
    /// </summary>
    public sealed record NoGame : DefenseOutcome;

    public sealed record NotReady(string Reason) : DefenseOutcome;

    public sealed record WaveLocked : DefenseOutcome;

    public sealed record AwayFromHome : DefenseOutcome;

    public sealed record QueueBusy : DefenseOutcome;

    public sealed record NothingToDo(Job Job) : DefenseOutcome;

    public sealed record Gone : DefenseOutcome;

    public sealed record RepairRefused(string Name, RepairVerdict Verdict) : DefenseOutcome;

    public sealed record RemoveRefused(string Name, RemoveVerdict Verdict) : DefenseOutcome;

    public sealed record NotQueued(Job Job, string Name) : DefenseOutcome;

    public sealed record StartFailed(Job Job, int Count) : DefenseOutcome;

    /// <summary>Work went in the queue.</summary>
    public sealed record Queued(Job Job, string Name) : DefenseOutcome;

    public sealed record Repaired(RepairTally Tally) : DefenseOutcome;

    public sealed record SquareTaken : DefenseOutcome;

    public sealed record NoPackage : DefenseOutcome;

    public sealed record InstallBusy : DefenseOutcome;

    public sealed record NoFreeSpot(string Name) : DefenseOutcome;

    public sealed record BankFailed(string Name) : DefenseOutcome;

    /// <summary>
    /// NotInstalled and Installing share the Name and FromBank pair, so either result of an install
    /// attempt reports through the same fields.
    /// </summary>
    public sealed record NotInstalled(string Name, bool FromBank) : DefenseOutcome;

    public sealed record Installing(string Name, bool FromBank) : DefenseOutcome;

    public sealed record Cleared(ClearTally Tally) : DefenseOutcome;
}
