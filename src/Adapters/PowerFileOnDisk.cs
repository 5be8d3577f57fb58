/*
 * The power settings file on disk. A file not yet written reads as empty text, and a file that
 * cannot be read as null. Replace writes the whole text to a file beside it and moves that over
 * the old one, so a failed write leaves the old file as it was.
 */
using DefenseManager.Core;

namespace DefenseManager.Adapters;

internal sealed class PowerFileOnDisk(string path, Action<string> log) : IPowerFile
{
    public string? Read()
    {
        try { return File.ReadAllText(path); }
        catch (FileNotFoundException) { return ""; }
        catch (Exception ex) { log($"reading the power settings in {path} failed: {ex.Message}"); return null; }
    }

    public bool Replace(string text)
    {
        var written = path + ".tmp";
        try
        {
            File.WriteAllText(written, text);
            File.Move(written, path, overwrite: true);
            return true;
        }
        catch (Exception ex) { log($"writing the power settings to {path} failed: {ex.Message}"); return false; }
    }
}
