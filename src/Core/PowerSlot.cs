/*
 * Tracks the current save and its power settings, reading them once per save and writing each edit
 * straight back to the file. Follow must see the save before Load, and Load must succeed before
 * edits.
 */
namespace DefenseManager.Core;

public sealed class PowerSlot(IPowerFile file)
{
    private string? _save;
    private string? _lastSave;
    private bool _isRead;

    public string? Save => _save;
    public PowerSettings Settings { get; private set; } = PowerSettings.None;

    public bool Follow(string? save)
    {
        if (save == _save)
            return false;
        // True only when moving to a save other than the last non-null one, so A, none, A gives
        // false but A, none, B gives true.
        var replaced = save is not null && _lastSave is not null && save != _lastSave;
        _save = save;
        _isRead = false;
        Settings = PowerSettings.None;
        if (save is not null)
            _lastSave = save;
        return replaced;
    }

    public SettingsLoad Load()
    {
        if (_save is not { } save)
            return SettingsLoad.NoSave;
        if (_isRead)
            return SettingsLoad.AlreadyRead;
        if (file.Read() is not { } text)
            return SettingsLoad.Unreadable;
        Settings = PowerFile.Read(text, save);
        _isRead = true;
        return SettingsLoad.Read;
    }

    public SettingsEdit SetDefense(DefenseKey key, PowerMode? mode)
    {
        return Edit(settings => settings.WithDefense(key, mode));
    }

    public SettingsEdit SetType(int configId, PowerMode? mode)
    {
        return Edit(settings => settings.WithType(configId, mode));
    }

    private SettingsEdit Edit(Func<PowerSettings, PowerSettings> change)
    {
        if (_save is not { } save)
            return SettingsEdit.NoSave;

        // The file is read again so lines written since the load, such as other saves' settings,
        // are kept.
        if (!_isRead || file.Read() is not { } text)
            return SettingsEdit.Unreadable;

        // Settings change before the write, so a failed Replace leaves memory ahead of the file.
        Settings = change(Settings);
        return file.Replace(PowerFile.Write(text, save, Settings)) ? SettingsEdit.Saved : SettingsEdit.NotSaved;
    }
}
