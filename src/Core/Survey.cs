/*
 * Immutable records hold one snapshot of the base, and Survey answers lookups of material name and
 * stock by item id, with a fallback for ids it lacks.
 */
using System.Collections.Generic;

namespace DefenseManager.Core;

public sealed record Material(string Name, string Icon, int Stock);

public sealed record RepairStamina(float Have, int NeededToStart);

public sealed record Survey(
    IReadOnlyList<Defense> Defenses,
    Spot Character,
    IReadOnlyDictionary<int, Material> Materials,
    QueueOnStart QueueOnStart,
    bool IsWaveLocked,
    bool IsHome,
    RepairStamina Stamina = null,
    bool IsChinese = false,
    Yard Yard = null,
    IReadOnlyList<DefensePackage> Packages = null,
    bool IsInstalling = false)
{
    /// <summary>
    /// An unknown id never fails: it falls back to Texts.UnnamedItem, given IsChinese and the id.
    /// </summary>
    public string MaterialName(int itemId) =>
        Materials.TryGetValue(itemId, out var m)
            ? m.Name
            : Texts.UnnamedItem.Say(IsChinese, itemId);

    /// <summary>
    /// A missing id reads as zero stock.
    /// </summary>
    public int Stock(int itemId) =>
        Materials.TryGetValue(itemId, out var m) ? m.Stock : 0;
}

public sealed record DefensePackage(
    int ConfigId,
    string Name,
    string Icon,
    IReadOnlyList<long> YardBags,
    int Banked)
{
    /// <summary>
    /// Sums bagged and banked copies, e.g. 2 yard bags plus 3 banked gives 5.
    /// </summary>
    public int Count => YardBags.Count + Banked;
}
