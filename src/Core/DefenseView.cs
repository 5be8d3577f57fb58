using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
namespace DefenseManager.Core;
/// <summary>
/// Everything the panel shows, as one JSON document the panel page draws.
/// </summary>
public static class DefenseView
{
    public static string? Of(DefenseRead read, PowerPolicy? power = null, bool isChinese = false, PanelSettings? settings = null) => read switch {
        DefenseRead.Ready ready => Build(ready.Survey, power, settings),
        DefenseRead.NotReady notReady => Empty(NotReadyNote(notReady, isChinese), settings),
        DefenseRead.NoGame => null,
        _ => throw new InvalidOperationException("unknown defense read " + read)
    };
    public static string Build(Survey survey, PowerPolicy? power = null, PanelSettings? settings = null)
    {
        var budget = MaterialBudget.Of(survey);
        var locked = LockedText(survey);
        var toRepair = survey.Defenses.Where(IsForRepairAll).ToList();
        var clearAll = survey.Defenses.Count(IsForClearAll);
        var materials = survey.Materials.OrderBy(entry => entry.Key).Select(entry =>
            MaterialJson(entry.Value, budget.Left(entry.Key), NeededBy(toRepair, entry.Key)));
        var rows = survey.Defenses.OrderBy(defense => defense.Name, StringComparer.Ordinal).ThenBy(defense => defense.Id)
            .Select(defense => RowJson(defense, survey, budget, locked is null, power));
        var packages = (survey.Packages ?? []).Where(package => package.Count > 0).OrderBy(package => package.Name, StringComparer.Ordinal)
            .Select(PackageJson);
        return Json(note: null, locked, toRepair.Count, clearAll, materials, rows, YardJson(survey.Yard), PowerModeJson(power?.Global, survey.IsChinese), SettingsJson(settings), packages);
    }
    /// <summary>The panel before there is anything to show, with the reason and the settings applied to it.</summary>
    public static string Empty(string? note, PanelSettings? settings = null)
        => Json(note, locked: null, repairAll: 0, clearAll: 0, [], [], yard: "null", @global: "null", SettingsJson(settings), []);

    /// <summary>
    /// The bar over the layout view's tabs, counted in a single pass over the defenses.
    /// The note is why nothing is being read, as on the panel page.
    /// </summary>
    public static string? Bar(DefenseRead read, bool isChinese = false)
    {
        switch (read)
        {
            case DefenseRead.Ready ready:
                (IReadOnlyList<Defense> defenses, var repairAll, var clearAll) = (ready.Survey.Defenses, 0, 0);
                for (var i = 0; i < defenses.Count; i++)
                {
                    if (IsForRepairAll(defenses[i])) repairAll++;
                    if (IsForClearAll(defenses[i])) clearAll++;
                }
                return BarJson(note: null, LockedText(ready.Survey), repairAll, clearAll);
            case DefenseRead.NotReady notReady:
                return BarJson(NotReadyNote(notReady, isChinese), locked: null, 0, 0);
            case DefenseRead.NoGame:
                return null;
            default:
                throw new InvalidOperationException("unknown defense read " + read);
        }
    }

    private static string BarJson(string? note, string? locked, int repairAll, int clearAll)
        => $"{{\"note\":{Str(note)},\"locked\":{Str(locked)},\"repairAll\":{Num(repairAll)},\"clearAll\":{Num(clearAll)}}}";

    /// <summary>Why a read is not ready, in the sentence the panel shows — in the game's language.</summary>
    private static string? NotReadyNote(DefenseRead.NotReady notReady, bool isChinese)
        => OutcomeMessage.Describe(new DefenseOutcome.NotReady(notReady.Reason), isChinese) ?? notReady.Reason;

    private static bool IsForRepairAll(Defense defense) => defense.IsDamaged && !defense.IsRepairQueued && !defense.IsRemovalQueued;
    private static bool IsForClearAll(Defense defense)
        => defense.IsBroken && RemoveCheck.Judge(defense) is RemoveVerdict.Allowed;

    /// <summary>Why the buttons are off, preferring the one that would not be fixed by moving rooms.</summary>
    private static string? LockedText(Survey survey)
    {
        if (survey.IsWaveLocked) return Texts.WaveLocked.Pick(survey.IsChinese);
        if (!survey.IsHome) return Texts.AwayFromHome.Pick(survey.IsChinese);
        return null;
    }

    private static string Json(string? note, string? locked, int repairAll, int clearAll,
        IEnumerable<string> materials, IEnumerable<string> rows, string yard, string global, string settings, IEnumerable<string> packages)
    {
        var json = new StringBuilder(4096);
        json.Append("{\"note\":").Append(Str(note)).Append(",\"locked\":").Append(Str(locked));
        json.Append(",\"repairAll\":").Append(Num(repairAll)).Append(",\"clearAll\":").Append(Num(clearAll));
        json.Append(",\"materials\":[").AppendJoin(',', materials).Append("],\"defenses\":[").AppendJoin(',', rows);
        json.Append("],\"yard\":").Append(yard).Append(",\"global\":").Append(global)
            .Append(",\"settings\":").Append(settings).Append(",\"packages\":[").AppendJoin(',', packages).Append("]}");
        return json.ToString();
    }

    /// <summary>One kind that is on the yard — counts, not states: the state of the devices is what the defense rows say.</summary>
    private static string PackageJson(DefensePackage package)
        => $"{{\"type\":{Num(package.ConfigId)},\"name\":{Str(package.Name)},\"icon\":{Str(package.Icon)}," +
           $"\"yard\":{Num(package.YardBags.Count)},\"bank\":{Num(package.Banked)}}}";

    private static string MaterialJson(Material material, int free, int need)
        => $"{{\"name\":{Str(material.Name)},\"icon\":{Str(material.Icon)},\"free\":{Num(free)},\"need\":{Num(need)}}}";

    /// <summary>
    /// One defense row. <paramref name="isUnlocked"/> is the single outside condition: no defense
    /// may be changed away from home or mid-wave, so it is folded into both flags here rather
    /// than left for every row check to remember.
    /// </summary>
    private static string RowJson(Defense defense, Survey survey, MaterialBudget budget, bool isUnlocked, PowerPolicy? power)
    {
        var repairVerdict = RepairCheck.Judge(defense, budget, survey);
        var removeVerdict = RemoveCheck.Judge(defense);
        var missing = budget.Missing(defense.Cost);
        var cost = defense.Cost.OrderBy(entry => entry.Key).Select(entry =>
            CostJson(survey, entry.Key, entry.Value, missing.GetValueOrDefault(entry.Key)));
        var place = survey.Yard?.PlaceAt(defense.Position);
        return $"{{\"id\":{Str(defense.Id.ToString(CultureInfo.InvariantCulture))},\"type\":{Num(defense.ConfigId)}," +
               $"\"name\":{Str(defense.Name)},\"icon\":{Str(defense.Icon)}," +
               $"\"row\":{(place?.Row is { } row ? Num(row) : "null")},\"col\":{(place?.Column is { } column ? Num(column) : "null")}," +
               $"\"cur\":{Num(defense.Current)},\"max\":{Num(defense.Max)}," +
               $"\"state\":{Str(State(defense))},\"queued\":{Str(Queued(defense))}," +
               $"\"cost\":[{string.Join(",", cost)}]," +
               $"\"canRepair\":{Bool(isUnlocked && repairVerdict is RepairVerdict.Allowed)},\"why\":{Str(OutcomeMessage.WhyNot(repairVerdict, survey.IsChinese))}," +
               $"\"canRemove\":{Bool(isUnlocked && removeVerdict is RemoveVerdict.Allowed)},\"removeWhy\":{Str(OutcomeMessage.WhyNotRemove(removeVerdict, survey.IsChinese))}," +
               $"\"power\":{PowerJson(defense, power, survey.IsChinese)}}}";
    }

    /// <summary>The power switch, or null when the defense has none or there is no policy yet.</summary>
    private static string PowerJson(Defense defense, PowerPolicy? power, bool isChinese)
    {
        if (defense.Power is not { } supply || power is null) return "null";
        var key = DefenseKey.Of(defense.ConfigId, defense.Position);
        return $"{{\"on\":{Bool(supply.IsOn)},\"managed\":{Bool(defense.IsPowerManaged)}," +
               $"\"mode\":{Str(PowerModes.Label(power.ModeOf(key), isChinese))}," +
               $"\"own\":{ModeName(power.Settings.DefenseSetting(key))}," +
               $"\"typeOwn\":{ModeName(power.Settings.TypeSetting(defense.ConfigId))}," +
               $"\"typeMode\":{PowerModeJson(power.TypeMode(defense.ConfigId), isChinese)}}}";
    }

    private static string ModeName(PowerMode? mode) => mode is { } value ? Str(PowerModes.ConfigName(value)) : "null";
    private static string PowerModeJson(PowerMode? mode, bool isChinese)
        => mode is { } value ? $"{{\"name\":{Str(PowerModes.ConfigName(value))},\"label\":{Str(PowerModes.Label(value, isChinese))}}}" : "null";
    /// <summary>
    /// The read of the yard, built once per yard instance rather than once per poll: the yard
    /// does not move between visits.
    /// </summary>
    private sealed record YardText(Yard Yard, string Json);
    private static YardText? _yardText;

    private static string YardJson(Yard? yard)
    {
        if (yard is null || yard.Squares.Count == 0) return "null";
        if (_yardText is { } cached && ReferenceEquals(cached.Yard, yard)) return cached.Json;

        var json = BuildYardJson(yard);
        _yardText = new YardText(yard, json);
        return json;
    }

    private static string BuildYardJson(Yard yard)
    {
        var plots = yard.Squares.Select(square =>
        {
            var at = yard.PlaceOf(square);
            return $"{{\"n\":{Str(square.Name)},\"r\":{Num(at.Row)},\"c\":{Num(at.Column)}," +
                   $"\"own\":{Bool(square.IsOwned)},\"price\":{Num(square.Price)}}}";
        });
        var wall = yard.Wall.Select(feature => $"{{\"kind\":{Str(feature.Kind == WallFeatureKind.Door ? "door" : "window")},\"at\":{Dec(yard.ColumnAt(feature.X))}}}");
        return $"{{\"cols\":{Num(yard.Columns)},\"rows\":{Num(yard.Rows)},\"squares\":[{string.Join(",", plots)}],\"wall\":[{string.Join(",", wall)}]}}";
    }

    /// <summary>
    /// The player's settings, as the panel draws them. Sent on every empty state too — the panel's
    /// controls belong on the first screen, not only once there is a layout to show.
    /// </summary>
    private static string SettingsJson(PanelSettings? settings)
        => settings is null? "null"
            : $"{{\"key\":{Str(settings.Key)},\"layout\":{Bool(settings.LayoutControls)}," +
            $"\"mode\":{Str(PowerModes.ConfigName(settings.DefaultMode))}," +
            $"\"range\":{Dec(settings.ProximityRange)},\"crawler\":{Dec(settings.CrawlerDodge)}," +
            $"\"armored\":{Dec(settings.ArmoredCrawlerDodge)},\"rate\":{Dec(settings.AttackRate)}," +
            $"\"waves\":{Bool(settings.AllowDuringWaves)},\"doors\":{Bool(settings.DoorUnlocks)}," +
            $"\"windows\":{Bool(settings.WindowUnlocks)},\"forts\":{Bool(settings.FortificationUnlocks)}}}";

    private static string Dec(double value) => Math.Round(value, 2).ToString("0.##", CultureInfo.InvariantCulture);

    private static string CostJson(Survey survey, int itemId, int count, int shortBy)
    {
        var name = survey.MaterialName(itemId);
        var icon = survey.Materials.TryGetValue(itemId, out var material) ? material.Icon : null;
        return $"{{\"name\":{Str(name)},\"icon\":{Str(icon)},\"count\":{Num(count)},\"short\":{Num(shortBy)}}}";
    }

    private static int NeededBy(IEnumerable<Defense> defenses, int itemId)
        => defenses.Sum(defense => defense.Cost.GetValueOrDefault(itemId));

    private static string State(Defense defense) => defense.IsBroken ? "broken" : defense.IsDamaged ? "damaged" : "intact";

    private static string? Queued(Defense defense) => defense.IsRemovalQueued ? "remove" : defense.IsRepairQueued ? "repair" : null;

    private static string Str(string? text) => text is null ? "null" : JsText.Literal(text);
    private static string Num(int value) => value.ToString(CultureInfo.InvariantCulture);
    private static string Bool(bool value) => value ? "true" : "false";
}
