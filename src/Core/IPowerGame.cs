/*
 * The port through which PowerControl and PowerPress read and switch powered defenses.
 */
namespace DefenseManager.Core;

public interface IPowerGame
{
    /// <summary>The powered defenses and what they are up against, or null with no game.</summary>
    PowerScene? ReadPower();

    /// <summary>The power state after the switch, or null when it could not be made.</summary>
    bool? TrySwitch(long defenseId, bool isOn);
}
