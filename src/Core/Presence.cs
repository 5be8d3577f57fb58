/*
 * Decides from the player's Where value whether the panel and the line under the button are shown.
 * It builds their view strings only when they are shown, so read runs only at Home and the game is
 * not read elsewhere.
 */
using System;

namespace DefenseManager.Core;

/// <summary>
/// Where the game is, and what that means for the repair panel.
/// </summary>
public static class Presence
{
    /// <summary>
    /// True when <paramref name="where"/> is standing in your own yard,
    /// where the defenses are and where they can be worked on.
    /// </summary>
    public static bool ShowsButton(Where where) => IsAtDefenses(where);

    /// <summary>
    /// The panel's view string for where the player is, or null when the
    /// panel must not be shown.
    /// </summary>
    public static string? PanelView(Where where, Func<DefenseRead> read, PowerPolicy? power = null, bool isChinese = false, PanelSettings? settings = null) =>
        ShowsButton(where) ? DefenseView.Of(read(), power, isChinese, settings) : null;

    /// <summary>
    /// The short view string for the button's line under it, or null when
    /// there is nothing to show. See <see cref="DefenseView.Bar"/>.
    /// </summary>
    public static string? BarView(Where where, Func<DefenseRead> read, bool isChinese = false) =>
        ShowsButton(where) ? DefenseView.Bar(read(), isChinese) : null;

    /// <summary>
    /// Only HomeBase counts. Expedition and NoGame both give false, and any other value throws
    /// instead of quietly hiding the panel.
    /// </summary>
    private static bool IsAtDefenses(Where where) => where switch
    {
        Where.HomeBase => true,
        Where.Expedition or Where.NoGame => false,
        _ => throw new ArgumentOutOfRangeException(nameof(where), where, "unknown place"),
    };
}
