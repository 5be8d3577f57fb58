/*
 * Closed set of outcomes for one defense-state read.
 */
namespace DefenseManager.Core;

public abstract record DefenseRead
{
    /// <summary>
    /// Private constructor lets only the nested records derive.
    /// </summary>
    private DefenseRead() { }

    public sealed record Ready(Survey Survey) : DefenseRead;

    public sealed record NotReady(string Reason) : DefenseRead;
    public sealed record NoGame : DefenseRead;
}
