/*
 * Holds the three day-one unlock switches as one value and answers, for a given UnlockGroup,
 * whether that group is on.
 */
namespace DefenseManager.Core;

// Which groups of day-one unlocks are on, each on its own: door upgrades, window
// upgrades and fortifications. None turns everything off.
//
// 哪些开局解锁已开启，各自独立：门的升级、窗户的升级和强化加固。None 表示全部关闭。
//
// A record rather than a bool[] so a changed value compares equal to the one already
// applied, and the panel's live watch does nothing when nothing changed -- an array would
// compare by identity and re-apply every sample.
//
// 用 record 而不是 bool[]，使未变化的值与已应用的值相等，面板的实时监视在没有变化时不会
// 有任何操作；数组按引用比较，会在每次采样时重新应用。
public sealed record UnlockSettings(bool Doors, bool Windows, bool Fortifications)
{
    /// <summary>
    /// A single shared instance. Being a record, it compares equal to any other all-false settings.
    /// </summary>
    public static UnlockSettings None { get; } = new(false, false, false);

    /// <summary>
    /// Any group value outside the three named ones reads as off.
    /// </summary>
    public bool IsOn(UnlockGroup group) => group switch
    {
        UnlockGroup.Doors => Doors,
        UnlockGroup.Windows => Windows,
        UnlockGroup.Fortifications => Fortifications,
        _ => false,
    };
}
