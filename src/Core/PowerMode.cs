/*
 * Names the ways an electrical defense can be powered.
 */
namespace DefenseManager.Core;

/// <summary>
/// How a managed defense is powered; GameDefault leaves it to the game's own switch.
/// </summary>
public enum PowerMode
{
    AlwaysOn,
    WaveOnly,
    Proximity,
    GameDefault,
}
