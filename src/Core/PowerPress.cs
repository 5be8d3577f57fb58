/*
 * Handles a request to set or clear the power mode of one electrical defense or of its whole type,
 * and returns the message to show. It finds the defense in the scene, passes the change to the
 * PowerSlot and turns the slot's edit result into text, where a cleared setting reports the mode
 * now inherited.
 */
namespace DefenseManager.Core;

public static class PowerPress
{
    public static string Set(PowerTarget target, long defenseId, PowerMode? mode, PowerScene scene,
        PowerSlot slot, PowerMode global, bool isChinese = false)
    {
        if (scene is null)
            return Texts.NoGame.Pick(isChinese);
        var unit = scene.Defenses.FirstOrDefault(candidate => candidate.Id == defenseId);
        // A defense missing from the scene or not electrical cannot be switched, so nothing is
        // edited.
        if (unit is null || !unit.IsElectrical)
            return Texts.NoSwitch.Pick(isChinese);

        var (edit, summary) = target switch
        {
            PowerTarget.Defense => SetDefense(unit, mode, slot, global, isChinese),
            PowerTarget.Type => SetType(unit, mode, slot, global, isChinese),
            _ => throw new ArgumentOutOfRangeException(nameof(target), target, "unknown power target"),
        };
        // NotSaved still shows the summary because the slot has already changed its in-memory
        // settings and only the file write failed.
        return edit switch
        {
            SettingsEdit.Saved => summary,
            SettingsEdit.NotSaved => Texts.Sentences(isChinese, summary, Texts.NotSaved.Pick(isChinese)),
            SettingsEdit.NoSave => Texts.NoSave.Pick(isChinese),
            SettingsEdit.Unreadable => Texts.Unreadable.Pick(isChinese),
            _ => throw new InvalidOperationException($"unknown settings edit {edit}"),
        };
    }

    private static (SettingsEdit, string) SetDefense(PowerUnit unit, PowerMode? next, PowerSlot slot, PowerMode global, bool isChinese)
    {
        var edit = slot.SetDefense(unit.Key, next);
        // A null mode clears the defense's own setting, so the summary names its type's mode, or
        // the global mode when the type has none.
        var summary = next is { } mode
            ? Texts.DefenseSet.Say(isChinese, unit.Name, PowerModes.Label(mode, isChinese))
            : Texts.DefenseFollowsType.Say(isChinese, unit.Name,
                PowerModes.Label(new PowerPolicy(slot.Settings, global).TypeMode(unit.ConfigId), isChinese));
        return (edit, summary);
    }

    private static (SettingsEdit, string) SetType(PowerUnit unit, PowerMode? next, PowerSlot slot, PowerMode global, bool isChinese)
    {
        var edit = slot.SetType(unit.ConfigId, next);
        var summary = next is { } mode
            ? Texts.TypeSet.Say(isChinese, unit.Name, PowerModes.Label(mode, isChinese))
            : Texts.TypeFollowsGlobal.Say(isChinese, unit.Name, PowerModes.Label(global, isChinese));
        return (edit, summary);
    }
}
