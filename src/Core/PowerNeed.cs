namespace DefenseManager.Core;

/// <summary>
/// Whether a unit's power should be on, or null when that is left to the game, and why.
/// </summary>
public readonly record struct PowerNeed(bool? IsOn, string Reason);
