/*
 * Names how an edit of the power settings ended.
 */
namespace DefenseManager.Core;

public enum SettingsEdit
{
    /// <summary>Changed and written to the file.</summary>
    Saved,

    /// <summary>Changed in memory, but the file write failed.</summary>
    NotSaved,

    /// <summary>Nothing changed: the game has no save to keep it under.</summary>
    NoSave,

    /// <summary>Nothing changed: the file could not be read.</summary>
    Unreadable,
}
