/*
 * Names where the player is, as far as the defenses are concerned.
 */
namespace DefenseManager.Core;

public enum Where
{
    /// <summary>No game after the disaster is loaded.</summary>
    NoGame,

    /// <summary>On the home map, where the defenses stand.</summary>
    HomeBase,

    /// <summary>On another map, away from the defenses.</summary>
    Expedition,
}
