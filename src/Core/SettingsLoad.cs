/*
 * Names how loading one save's power settings ended.
 */
namespace DefenseManager.Core;

public enum SettingsLoad
{
    NoSave,
    AlreadyRead,
    Unreadable,
    Read,
}
