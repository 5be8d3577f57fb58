namespace DefenseManager.Core;

/// <summary>
/// A power-consuming unit as the game sees it.
/// </summary>
public sealed record PowerUnit(
    long Id,
    int ConfigId,
    string Name,
    Spot Position,
    bool IsElectrical,
    bool IsBroken,
    bool IsOperational,
    bool IsOn)
{
    /// A unit whose power we manage: electric, working, and able to run.
    public bool IsManaged => PowerPlanner.IsManaged(IsElectrical, IsBroken, IsOperational);

    /// The per-defense mode is keyed by this.
    public DefenseKey Key => DefenseKey.Of(ConfigId, Position);
}
