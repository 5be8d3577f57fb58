/*
 * Keeps the automatic power pass and the panel's power presses on the loaded save. About once a
 * second Update follows the save through the power slot and runs PowerControl with the global mode
 * and range that Use set, logging each switch made or refused. The pass waits while the Layout
 * screen is open, since defenses moved there change the keys their settings are stored under.
 */
using DefenseManager.Core;
using GameCore.HotUpdate;

namespace DefenseManager.Adapters;

internal sealed class PowerSession(GamePower game, PowerSlot slot, Action<string> log)
{
    private const float RunSeconds = 1f;
    private readonly PowerControl _control = new();
    private PowerMode _global = PowerMode.WaveOnly;
    private double _range;
    private float _nextRunAt;
    private SettingsLoad? _loggedLoad;

    /// <summary>The mode of defenses with no setting of their own, and the Proximity range.</summary>
    public void Use(PowerMode global, float range)
    {
        _global = global;
        _range = range;
        _nextRunAt = 0f;
    }

    public void Update(float now, Func<bool> isInLayout)
    {
        if (now < _nextRunAt) return;
        _nextRunAt = now + RunSeconds;
        if (isInLayout() || Policy() is not { } policy) return;
        foreach (var change in _control.Run(game, policy, _range))
        {
            var onOff = change.IsOn ? "on" : "off";
            log(change.IsDone
                ? $"power {onOff}: {change.Defense.Name} ({change.Defense.Id}), {change.Reason}"
                : $"the game would not switch {change.Defense.Name} ({change.Defense.Id}) {onOff}, {change.Reason}");
        }
    }

    /// <summary>The save's settings under the global mode; null while the settings file cannot be read.</summary>
    public PowerPolicy? Policy() => FollowSave() == SettingsLoad.Unreadable ? null : new PowerPolicy(slot.Settings, _global);

    /// <summary>Sets or clears the power mode of a defense or its type, and says how it went.</summary>
    public string Press(PowerTarget target, long defenseId, PowerMode? mode)
    {
        FollowSave();
        _nextRunAt = 0f;
        return PowerPress.Set(target, defenseId, mode, game.ReadPower(), slot, _global, GameLanguage.IsChinese());
    }

    /// <summary>A game that was never saved has no save name, and so no settings of its own.</summary>
    private SettingsLoad FollowSave()
    {
        slot.Follow(GameSingleton.Existing<GameSaveManager>()?.gameSave?.SaveName);
        var load = slot.Load();
        if (load == SettingsLoad.Read || (load != SettingsLoad.AlreadyRead && load != _loggedLoad))
            log(load == SettingsLoad.Read ? $"power settings read for save {slot.Save}" : $"power settings not read: {load}");
        if (load != SettingsLoad.AlreadyRead) _loggedLoad = load;
        return load;
    }
}
