/*
 * Reads and rewrites a tab-separated settings file that holds power modes for many saves at once,
 * where each line names a percent-escaped save, whether it targets one defense or a whole type,
 * the defense key or numeric furniture id, and a mode name. Read turns one save's lines into a
 * PowerSettings. Write keeps every other line and replaces that save's settings with the given
 * ones. The two stay in step through IsReadSetting, which accepts exactly the lines Read uses, so
 * any change to what Read accepts must be mirrored there.
 */
using System.Globalization;
using System.Text;

namespace DefenseManager.Core;

public static class PowerFile
{
    public const string Header = "# Defense Manager power settings. One line per setting: save, defense or type, defense key or furniture id, mode.";
    private const char Separator = '\t';
    private const string DefenseKind = "defense";
    private const string TypeKind = "type";

    public static PowerSettings Read(string text, string save)
    {
        var settings = PowerSettings.None;
        // A later line for the same key wins because each With call replaces the earlier value,
        // and a line with an unknown mode is skipped rather than failing the whole read.
        foreach (var fields in from line in Lines(text) select Fields(line) into fields where IsSave(fields, save) select fields)
        {
            if (PowerModes.Parse(fields[3]) is not { } mode)
                continue;
            if (IsDefense(fields, out var key))
                settings = settings.WithDefense(key, mode);
            else if (IsType(fields, out var configId))
                settings = settings.WithType(configId, mode);
        }
        return settings;
    }

    public static string Write(string text, string save, PowerSettings settings)
    {
        var file = new StringBuilder().Append(Header).Append('\n');
        var escaped = Uri.EscapeDataString(save);
        // Other saves' lines, comments and lines Read ignores are copied unchanged, while this
        // save's accepted lines are dropped and rewritten below, so stale or duplicate entries for
        // it disappear.
        foreach (var line in from line in Lines(text) let fields = Fields(line) where !IsReadSetting(fields, save) select line)
            file.Append(line).Append('\n');

        // Sorting defense keys by ordinal string and types by numeric id keeps the output the same
        // across writes.
        foreach (var (key, mode) in settings.Defenses.OrderBy(entry => entry.Key.ToString(), StringComparer.Ordinal))
            Append(file, escaped, DefenseKind, key.ToString(), mode);
        foreach (var (configId, mode) in settings.Types.OrderBy(entry => entry.Key))
            Append(file, escaped, TypeKind, configId.ToString(CultureInfo.InvariantCulture), mode);
        return file.ToString();
    }

    private static void Append(StringBuilder file, string save, string kind, string target, PowerMode mode)
    {
        file.Append(string.Join(Separator, save, kind, target, PowerModes.ConfigName(mode))).Append('\n');
    }

    private static IEnumerable<string> Lines(string? text)
    {
        // Dropping the header here stops Write from emitting it twice, and trimming a trailing
        // carriage return lets CRLF files parse.
        return (text ?? "").Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.Length > 0 && line != Header);
    }

    // Comment lines hold users' own notes; handing those to Split would eat them on the next write.
    private static string[] Fields(string line)
    {
        return line.StartsWith('#') ? [] : line.Split(Separator);
    }

    private static bool IsSave(string[] fields, string save)
    {
        return fields.Length == 4 && Unescape(fields[0]) == save;
    }

    private static bool IsReadSetting(string[] fields, string save)
    {
        return IsSave(fields, save) && PowerModes.Parse(fields[3]) is not null
            && (IsDefense(fields, out _) || IsType(fields, out _));
    }

    private static bool IsDefense(string[] fields, out DefenseKey key)
    {
        key = default;
        return fields[1] == DefenseKind && DefenseKey.TryParse(fields[2], out key);
    }

    private static bool IsType(string[] fields, out int configId)
    {
        configId = 0;
        return fields[1] == TypeKind && TryConfigId(fields[2], out configId);
    }

    private static string? Unescape(string text)
    {
        try { return Uri.UnescapeDataString(text); }
        catch (UriFormatException) { return null; }
    }

    private static bool TryConfigId(string text, out int configId)
    {
        // NumberStyles.None accepts only plain digits, so "-3" or " 3" is not a type id.
        return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out configId);
    }
}
