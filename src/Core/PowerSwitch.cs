namespace DefenseManager.Core;

/// <summary>
/// What one scene did about one defense's power.
///
/// IsDone says whether the game reported the switch as made.
/// </summary>
public sealed record PowerSwitch(PowerUnit Defense, bool IsOn, string Reason, bool IsDone);
