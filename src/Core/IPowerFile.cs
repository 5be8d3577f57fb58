/*
 * The port through which PowerSlot reads and replaces the power settings file.
 */
namespace DefenseManager.Core;

public interface IPowerFile
{
    /// <summary>The whole text, empty when there is no file yet, or null when it cannot be read.</summary>
    string? Read();

    /// <summary>Writes the whole text in place of the old; false when the write failed.</summary>
    bool Replace(string text);
}
