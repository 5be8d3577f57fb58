/*
 * Binds every setting of the mod to the BepInEx config file, then builds the log, the Harmony
 * instance, the power file, the power, unlock and defense sessions, and the panel config that
 * holds the entries. The global patches go on once, and the attack rate is read a single time.
 * Every other setting gets an apply delegate on the panel config that pushes its current values
 * into a session or patch. Each delegate is registered with the entries it reads. Last, the
 * session, unlocks and log are handed to the ticker's static fields before the ticker component is
 * added.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace DefenseManager;

using System;
using Core;

// The plugin: the composition root, and the one place that reads the game's config file.
// Everything it wires up is either pure (Core) or behind a port (Adapters).
//
// 插件：组合根，也是唯一读取游戏配置文件的地方。
// 它接起来的每一样要么是纯的（Core），要么藏在端口后面（Adapters）。
[BepInPlugin(Guid, "Defense Manager", Version)]
[BepInDependency("com.dev.survivallog.exiledtoolkit", ">=0.12.0")]
[BepInDependency("com.dev.survivallog.packagebank", BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// Used both as the BepInEx plugin id and as the Harmony instance id, so every patch applied in
    /// Load is grouped under this one id.
    /// </summary>
    private const string Guid = "com.dev.survivallog.defensemanager";
    private const string Version = "0.10.0";

    /// <summary>
    /// Per-defense power choices are kept in this separate file in the BepInEx config folder, next
    /// to the main config file rather than inside it.
    /// </summary>
    private const string PowerFileName = "com.dev.survivallog.defensemanager.power.txt";

    public override void Load()
    {
        // Binds the panel size setting, where the toolkit offers one.
        Adapters.OptionalUiSize.Bind(Config);

        // KeyCode.None leaves the panel with no key. Whatever is stored is passed unchanged to
        // session.UseControls by ApplyControls.
        var keyEntry = Config.Bind(
            "Controls",
            "PanelKey",
            KeyCode.None,
            "Key that opens and closes the Defense Manager panel. Unbound by default: the shield " +
            "button in the bottom-left corner of the screen opens the panel. Set a key here to " +
            "open it from the keyboard too.\n" +
            "打开和关闭 Defense Manager 面板的按键。默认不绑定：屏幕左下角的盾牌按钮可以打开面板。" +
            "在这里设置按键后，也可以用键盘打开。");
        var layoutControlsEntry = Config.Bind(
            "Controls",
            "LayoutControls",
            true,
            "Show Repair all, Clear all broken and Defense list buttons at the top middle of the " +
            "game's Layout screen. Set to false to hide them; the shield button and the panel key, " +
            "if one is set, still work.\n" +
            "在游戏「规划模式」界面的顶部中间显示「全部修理」「清除全部损毁」「防御列表」三个按钮。" +
            "设为 false 则隐藏这些按钮，盾牌按钮和面板按键（如已设置）照常可用。");
        // The value is stored as text, not as the enum. Both the default and the accepted list
        // come from PowerModes, so the file can only hold one of PowerModes.ConfigNames.
        var powerDefaultEntry = Config.Bind(
            "Power",
            "DefaultMode",
            PowerModes.ConfigName(PowerMode.WaveOnly),
            new ConfigDescription(
                "How electrical defenses are powered when neither the defense nor its type has a " +
                "setting of its own in the Defense Manager panel. " +
                "WaveOnly: on during waves and while zombies are at the base, off otherwise. " +
                "AlwaysOn: always on. " +
                "Proximity: on while a living zombie is within ProximityRange, off once none has been in range for 10 game minutes. " +
                "Default: the mod leaves the defense alone and the game's own power switch decides.\n" +
                "电力防御设施在该设施及其类型都没有单独设置（在 Defense Manager 面板中设置）时的供电方式。" +
                "WaveOnly：尸潮期间以及基地有僵尸时开启，其余时间关闭。" +
                "AlwaysOn：始终开启。" +
                "Proximity：有活着的僵尸进入 ProximityRange 范围内时开启，范围内连续 10 分钟游戏时间没有僵尸后关闭。" +
                "Default：本模组不干预，由游戏自身的电源开关决定。",
                new AcceptableValueList<string>(PowerModes.ConfigNames)));
        // AcceptableValueRange makes BepInEx clamp the value into 1 to 100, so a file value of 150
        // is read as 100.
        var proximityRangeEntry = Config.Bind(
            "Power",
            "ProximityRange",
            15f,
            new ConfigDescription(
                "How close, in meters, a living zombie must come to turn on a defense set to " +
                "Proximity. Measured along the ground; height does not count. 15 by default, from 1 " +
                "to 100.\n" +
                "设为 Proximity 的防御设施在活着的僵尸进入多少米范围内时开启。按地面水平距离计算，不计高度。" +
                "默认 15，可设为 1 到 100。",
                new AcceptableValueRange<float>(SettingChange.RangeMin, SettingChange.RangeMax)));
        // Both dodge chances are clamped to 0 to 1. ApplyDodge reads the two entries through
        // config.Dodge, so they are always applied as a pair.
        var crawlerDodgeEntry = Config.Bind(
            "Combat",
            "CrawlerDodgeChance",
            0.25f,
            new ConfigDescription(
                "Chance that a Crawler Zombie dodges a hit from the Mechanical Chainsaw, from 0 " +
                "(every hit lands) to 1 (never hit). In the base game it is 1, so the chainsaw blade " +
                "never hits crawlers. 0.25 by default.\n" +
                "「爬行者丧尸」闪避「机械电锯」攻击的概率，0（每次都命中）到 1（永远打不到）。" +
                "原版游戏中为 1，电锯刀片完全打不到爬行者。默认 0.25。",
                new AcceptableValueRange<float>(0f, 1f)));
        var armoredCrawlerDodgeEntry = Config.Bind(
            "Combat",
            "ArmoredCrawlerDodgeChance",
            0.25f,
            new ConfigDescription(
                "Chance that an Armored Crawler Zombie dodges a hit from the Mechanical Chainsaw, from 0 " +
                "(every hit lands) to 1 (never hit). In the base game it is 1. 0.25 by default.\n" +
                "「重甲爬行者丧尸」闪避「机械电锯」攻击的概率，0（每次都命中）到 1（永远打不到）。" +
                "原版游戏中为 1。默认 0.25。",
                new AcceptableValueRange<float>(0f, 1f)));
        var attackRateEntry = Config.Bind(
            "Combat",
            "DeviceAttackRate",
            1f,
            new ConfigDescription(
                "How often defense devices strike: 2 strikes twice as often, 0.5 half as often, 1 is " +
                "the game's own rate. Each strike of a powered device uses power, so a higher rate " +
                "also uses more power. 1 by default, from 0.25 to 10. Takes effect at the next game " +
                "start.\n" +
                "防御设施攻击的频率：2 为两倍频率，0.5 为一半，1 为游戏原速。用电的防御设施每次攻击都耗电，" +
                "所以频率越高耗电越多。默认 1，可设为 0.25 到 10。下次启动游戏时生效。",
                new AcceptableValueRange<float>(DeviceAttackRate.Slowest, DeviceAttackRate.Fastest),
                "ModManager.Restart"));
        var waveWorkEntry = Config.Bind(
            "Combat",
            "AllowDuringWaves",
            false,
            "Let defenses be repaired, removed, installed and moved while a zombie wave is on. The " +
            "base game locks all of these until the wave ends. Off by default. Robot repairs and " +
            "expeditions still wait for the wave to end.\n" +
            "允许在尸潮进行时修理、拆除、安装和移动防御设施。原版游戏在尸潮结束前禁止这些操作。" +
            "默认关闭。机器人修理和外出探索仍需等尸潮结束。");
        var doorsEntry = Config.Bind(
            "Unlocks",
            "DoorUpgradesFromDayOne",
            false,
            "Give the door's Advanced Repair and Advanced Reinforce options, with the Door Repair " +
            "Kit and All-Purpose Strengthener recipes, from the first day of a story run. The base " +
            "game gives them on days 2 and 5. Off by default. Turning it off takes back what the " +
            "mod gave, unless the game has given it by then.\n" +
            "在剧情模式开局第一天就提供门的「高级修理」「高级加固」选项，以及「门板修补材料」「万能加固件」配方。" +
            "原版游戏在第 2 天和第 5 天提供。默认关闭。关闭后会收回本模组提供的内容，游戏已经提供的除外。");
        var windowsEntry = Config.Bind(
            "Unlocks",
            "WindowUpgradesFromDayOne",
            false,
            "Give the window's Advanced Repair, Advanced Reinforce and Reinforce Window options, " +
            "with the Window Repair Kit and All-Purpose Strengthener recipes, from the first day of " +
            "a story run. The base game gives them on days 13 and 14. Off by default. Turning it off " +
            "takes back what the mod gave, unless the game has given it by then.\n" +
            "在剧情模式开局第一天就提供窗户的「高级修理」「高级加固」「加固窗户」选项，以及「窗户修补材料」「万能加固件」配方。" +
            "原版游戏在第 13 天和第 14 天提供。默认关闭。关闭后会收回本模组提供的内容，游戏已经提供的除外。");
        var fortificationsEntry = Config.Bind(
            "Unlocks",
            "FortificationsFromDayOne",
            false,
            "Give the Reinforce Fortifications option on doors and windows, with the Fortification " +
            "Reinforcement Components recipe, from the first day of a story run. The base game gives " +
            "it on day 54. Off by default. Turning it off takes back what the mod gave, unless the " +
            "game has given it by then.\n" +
            "在剧情模式开局第一天就提供门窗的「强化加固」选项，以及「强化加固件」配方。原版游戏在第 54 天提供。" +
            "默认关闭。关闭后会收回本模组提供的内容，游戏已经提供的除外。");

        // Read once, before any patch goes on. The clamped 0.25 to 10 value becomes the rate that
        // is handed by value to AttackRatePatch, so later edits to attackRateEntry cannot reach it
        // until the next start. No live watch is set on that entry.
        var attackRate = DeviceAttackRate.From(attackRateEntry.Value);
        // The log writes both to BepInEx's own logger and to defense-manager.log in the BepInEx
        // root folder. Its Write method is the callback that every adapter below receives.
        var log = new Adapters.DefenseLog(
            Log, Path.Combine(BepInEx.Paths.BepInExRootPath, "defense-manager.log"));
        var harmony = new Harmony(Guid);
        // The slot wraps the on-disk power file, so what the power session stores through it ends
        // up in that file. GamePower is the session's other side.
        var powerSlot = new PowerSlot(new Adapters.PowerFileOnDisk(
            Path.Combine(BepInEx.Paths.ConfigPath, PowerFileName), log.Write));
        var power = new Adapters.PowerSession(new Adapters.GamePower(log.Write), powerSlot, log.Write);
        // The same entry objects are passed here and to the live watches below. A value changed
        // through the panel config and a value sampled by a watch are therefore one stored value.
        var config = new Adapters.PanelConfig(
            keyEntry, layoutControlsEntry, powerDefaultEntry, proximityRangeEntry,
            crawlerDodgeEntry, armoredCrawlerDodgeEntry, attackRateEntry, waveWorkEntry,
            doorsEntry, windowsEntry, fortificationsEntry);
        var unlocks = new Adapters.UnlockSession(log.Write);
        // The defense session gets the same power session and panel config objects that the apply
        // delegates use, so it works off one shared power state and one set of settings.
        var session = new Adapters.DefenseSession(
            new Adapters.GameDefenses(log.Write), power, new Adapters.WebPage(log.Write),
            config, log.Write);
        log.Write($"===== Defense Manager {Version} started, device attack rate {attackRate.Value}");

        // These patches are applied once for the whole game, not only while a page is open.
        // The attack rate is fixed here at start; the others read the live config when they run.
        Adapters.InputGate.Apply(harmony, log.Write);
        Adapters.PageMessages.Apply(harmony, log.Write);
        Adapters.DodgeRulesPatch.Apply(harmony, log.Write);
        Adapters.AttackRatePatch.Apply(harmony, attackRate, log.Write);
        Adapters.WaveLockPatch.Apply(harmony, log.Write);

        // Each delegate reads config at the moment it is called, not when it is created, so the
        // same closure serves every application of the setting.
        config.ApplyControls = () =>
        {
            session.UseControls(config.PanelKey, config.LayoutControls);
            log.Write($"key {config.PanelKey}, Layout controls {(config.LayoutControls ? "on" : "off")}");
        };
        // Mode and range are pushed in one call, so a change to either entry re-applies both.
        config.ApplyPower = () =>
        {
            power.Use(config.DefaultMode, config.ProximityRange);
            log.Write(
                $"power default {PowerModes.ConfigName(config.DefaultMode)}, " +
                $"proximity range {config.ProximityRange} m");
        };
        config.ApplyDodge = () => Adapters.DodgeRulesPatch.Use(config.Dodge);
        config.ApplyWaveWork = () => Adapters.WaveLockPatch.Use(config.AllowDuringWaves);
        config.ApplyUnlocks = () =>
        {
            // Read once into a local, so unlocks.Use and the log line below see the same snapshot
            // of the three switches.
            var settings = config.Unlocks;
            unlocks.Use(settings);
            log.Write(
                $"unlocks from day one: doors {(settings.Doors ? "on" : "off")}, " +
                $"windows {(settings.Windows ? "on" : "off")}, " +
                $"fortifications {(settings.Fortifications ? "on" : "off")}");
        };

        // Each watch is given exactly the entries its delegate reads.
        Adapters.OptionalLive.Watch(config.ApplyControls, keyEntry, layoutControlsEntry);
        Adapters.OptionalLive.Watch(config.ApplyPower, powerDefaultEntry, proximityRangeEntry);
        Adapters.OptionalLive.Watch(
            config.ApplyDodge, crawlerDodgeEntry, armoredCrawlerDodgeEntry);
        Adapters.OptionalLive.Watch(config.ApplyWaveWork, waveWorkEntry);
        Adapters.OptionalLive.Watch(config.ApplyUnlocks, doorsEntry, windowsEntry, fortificationsEntry);

        // The ticker's static fields are set before the component is added, so they are already in
        // place when it first runs.
        Adapters.DefenseTicker.Session = session;
        Adapters.DefenseTicker.Unlocks = unlocks;
        Adapters.DefenseTicker.Log = log.Write;
        AddComponent<Adapters.DefenseTicker>();
    }
}
