/*
 * Holds one immutable set of saved panel options; the four trailing flags default to false when
 * omitted.
 */
namespace DefenseManager.Core;

public sealed record PanelSettings(string Key,
    bool LayoutControls,
    PowerMode DefaultMode,
    float ProximityRange,
    float CrawlerDodge,
    float ArmoredCrawlerDodge,
    float AttackRate,
    bool AllowDuringWaves = false,
    bool DoorUnlocks = false,
    bool WindowUnlocks = false,
    bool FortificationUnlocks = false);
