/*
 * Holds every English and Chinese text the mod shows. Each Phrase is built from an English text
 * and then a Chinese one. A Counted holds a One and a Many Phrase, and Page pairs each text the
 * page script needs with its key. Every text is a whole sentence or a fragment with numbered
 * slots, so each language can place the filled values in its own word order. Collect gathers all
 * of these into All, one entry each.
 */
using System;
using System.Collections.Generic;

namespace DefenseManager.Core;

/// <summary>
/// Every sentence the mod writes, in one place.
///
/// The reason for sentences rather than labels is that English and
/// Chinese do not share word order: what is Joined cannot be translated.
/// </summary>
public static class Texts
{
    private const string Log = "BepInEx/defense-manager.log";

    /// <summary>
    /// Joins sentences with the spacing the language reads with: a space
    /// between English sentences, none between Chinese ones.
    /// </summary>
    public static string Sentences(bool isChinese, params IEnumerable<string> sentences) => string.Join(isChinese ? "" : " ", sentences);

    /// <summary>
    /// Every phrase below, counted forms and page phrases included, each once.
    /// </summary>
    private static List<Phrase> Collect()
    {
        // Collect runs from the initializer of All. All is declared after every Phrase field,
        // after Page and after Counts, and static initializers run in text order, so each entry
        // here is already set when Collect reads it; moving All above any of them would put nulls
        // in this list. A new named phrase reaches All only if it is added here, to Counts or to
        // Page.
        List<Phrase> all =
        [
            NotReady, WaveLocked, AwayFromHome, InLayout, QueueBusy, AllRepaired, NoneBroken, Gone,
            NotQueued, StartFailed, RepairJob, RepairJobs, RemovalJob, RemovalJobs, QueuedRepair, QueuedRemoval,
            NothingRepaired, NothingCleared, SquareTaken, NoPackage, InstallBusy, NoFreeSpot, BankFailed,
            NotInstalled, Installing, TakenOutOfBank, BeingRemoved, BeingRepaired, RefusedByQueue, ShortOfMaterials,
            ShortfallNamed, AndMore, CantRepairCount, CantRepairCountWhy, AlreadyQueuedRepair, QueuedForRemoval,
            NeedsNoRepair, CantRepairWhy, CantRepair, CantRepairShort, AlreadyQueuedRemoval, QueuedForRepair, NotAllowed,
            Needs, RepairQueuedFirst, NeedItem, OutOfStamina, UnnamedItem, NoWorld, ReadFailed, NoRepair, CostUnreadable,
            CheckFailed, Source, Failed, NoSave, Unreadable, NoGame, NoSwitch, NotSaved,
            DefenseSet, DefenseFollowsType, TypeSet, TypeFollowsGlobal, AlwaysOn, WaveOnly, Proximity, GameDefault, Saved, SavedAtRestart,
        ];

        // Each counted form is a new Phrase built inside its Counted and is not listed above, so
        // both forms go in without a duplicate check.
        foreach (Counted c in Counts)
        {
            all.Add(c.One);
            all.Add(c.Many);
        }

        // Page reuses WaveOnly, Proximity, AlwaysOn and GameDefault under its mode keys. Those are
        // already in the list, so the Contains check keeps them to one entry each. The key is
        // dropped because All holds phrases only.
        foreach ((_, Phrase p) in Page)
        {
            if (!all.Contains(p))
            {
                all.Add(p);
            }
        }

        // The order is the listed phrases, then the One and Many forms of each counted sentence,
        // then the page phrases not already present.
        return all;
    }

    // ---------------------------------------------------------------
    // Work
    // ---------------------------------------------------------------

    public static readonly Phrase NotReady = new("Can't manage defenses right now: {0}.", "现在无法管理防御设施：{0}。");
    /// <summary>
    /// Both texts name the setting the player must turn on. They must read the same as the label
    /// under the "setWaves" key in Page, "Work during waves" and 「尸潮期间操作」, or the player is sent to
    /// a setting they cannot find.
    /// </summary>
    public static readonly Phrase WaveLocked = new(
        "A zombie wave is on: defenses can't be repaired or removed until it ends. Work during waves in Settings lifts this.",
        "尸潮正在进行：结束前无法修理或拆除防御设施。可在设置中开启「尸潮期间操作」。");
    public static readonly Phrase AwayFromHome = new("Go home first: your defenses are there.", "请先回家：你的防御设施在那里。");
    /// <summary>
    /// "Layout" and 「规划模式」 name the same screen here and in the Page texts under setLayout,
    /// buildHere and unlockFor, so a change to one name has to be made in all of them.
    /// </summary>
    public static readonly Phrase InLayout = new("Work starts when you leave Layout.", "离开「规划模式」后开始工作。");
    public static readonly Phrase QueueBusy = new("Finish or cancel your queued actions first.", "请先完成或取消已排队的行动。");
    public static readonly Phrase AllRepaired = new("Every defense is in full repair.", "所有防御设施都不需要修理。");
    public static readonly Phrase NoneBroken = new("No broken defenses.", "没有损毁的防御设施。");
    public static readonly Phrase Gone = new("That defense is gone.", "这个防御设施已经不在了。");
    /// <summary>
    /// The Chinese text places {1} before {0}. Arguments go by position, so both languages take the
    /// same arguments in the same order, and no caller has to know which language reorders them.
    /// </summary>
    public static readonly Phrase NotQueued = new("The game would not queue the {0} of {1}.", "游戏没有把{1}加入{0}队列。");
    /// <summary>
    /// The log path is written out in every text that points at it: StartFailed, BankFailed,
    /// ReadFailed, CheckFailed, Failed and Unreadable. Moving the log means editing each of these
    /// texts.
    /// </summary>
    public static readonly Phrase StartFailed = new("Could not start the {0}, see BepInEx/defense-manager.log.", "无法开始{0}，详见 BepInEx/defense-manager.log。");

    /// <summary>
    /// The job words come in singular and plural. The Chinese plural adds 工作 where English adds an
    /// s, so each is its own phrase rather than one word with a suffix.
    /// </summary>
    public static readonly Phrase RepairJob = new("repair", "修理");
    public static readonly Phrase RepairJobs = new("repairs", "修理工作");
    public static readonly Phrase RemovalJob = new("removal", "拆除");
    public static readonly Phrase RemovalJobs = new("removals", "拆除工作");
    /// <summary>
    /// The Chinese texts put no space around a name in a slot ("正在修理{0}。") but keep one around a
    /// number ("还有 {0} 项"). New texts should follow the same spacing so they read alike.
    /// </summary>
    public static readonly Phrase QueuedRepair = new("Repairing {0}.", "正在修理{0}。");
    public static readonly Phrase QueuedRemoval = new("Removing {0}.", "正在拆除{0}。");

    // ---------------------------------------------------------------
    // Install
    // ---------------------------------------------------------------

    public static readonly Phrase SquareTaken = new("That square is not free any more.", "这个格子已经不是空格了。");
    /// <summary>
    /// "Package Bank" stays in English inside every Chinese text, here and in Page, so all of them
    /// name the bank the same way.
    /// </summary>
    public static readonly Phrase NoPackage = new("No package of that defense in the yard or in Package Bank.", "院子里和 Package Bank 中都没有这个防御设施的包裹。");
    public static readonly Phrase InstallBusy = new("Already installing something: let it finish first.", "正在安装别的东西：请等它完成。");
    public static readonly Phrase NoFreeSpot = new("{0} is in Package Bank, but every yard package spot is full.", "{0}在 Package Bank 中，但院子里的包裹位都满了。");
    public static readonly Phrase BankFailed = new("Package Bank would not give {0} back, see BepInEx/defense-manager.log.", "Package Bank 没能取出{0}，详见 BepInEx/defense-manager.log。");
    public static readonly Phrase NotInstalled = new("The game would not install {0} there.", "游戏无法在这里安装{0}。");
    public static readonly Phrase Installing = new("Installing {0}.", "正在安装{0}。");
    public static readonly Phrase TakenOutOfBank = new("Took it out of Package Bank, it is in the yard now.", "已从 Package Bank 取出，现在在院子里。");

    // ---------------------------------------------------------------
    // Replies
    // ---------------------------------------------------------------

    public static readonly Phrase NothingRepaired = new("Nothing repaired.", "没有修理任何防御设施。");
    /// <summary>
    /// The English One form writes "1" outright, but the Chinese One form still reads {0}, so
    /// callers must pass the count even when they use the One form. With a count of 1 it reads
    /// "已在修理：还有 1 项修理在排队。". The two Chinese forms are the same text because the Chinese does not
    /// change with the number.
    /// </summary>
    public static readonly Counted AlreadyRepairing = new(
        new("Already repairing: 1 repair still queued.", "已在修理：还有 {0} 项修理在排队。"),
        new("Already repairing: {0} repairs still queued.", "已在修理：还有 {0} 项修理在排队。"));
    public static readonly Counted Repairing = new(new("Repairing 1 defense.", "正在修理 {0} 个防御设施。"), new("Repairing {0} defenses.", "正在修理 {0} 个防御设施。"));
    /// <summary>
    /// These texts take two counts: {0} for the defenses started now and {1} for those already
    /// queued. The English One form fixes {0} at 1 but still reads {1}. With 1 and 4, English gives
    /// "Repairing 1 defense, 4 more already queued." and Chinese gives "正在修理 1 个防御设施，另有 4 个已在队列中。".
    /// </summary>
    public static readonly Counted RepairingMore = new(
        new("Repairing 1 defense, {1} more already queued.", "正在修理 {0} 个防御设施，另有 {1} 个已在队列中。"),
        new("Repairing {0} defenses, {1} more already queued.", "正在修理 {0} 个防御设施，另有 {1} 个已在队列中。"));

    public static readonly Phrase NothingCleared = new("Nothing cleared.", "没有清除任何防御设施。");
    /// <summary>
    /// This follows the same pattern as AlreadyRepairing, but for removals. The English says
    /// "clearing" to match the "Clear all broken" button in Page, while the count still names
    /// removals.
    /// </summary>
    public static readonly Counted AlreadyClearing = new(
        new("Already clearing: 1 removal still queued.", "已在清除：还有 {0} 项拆除在排队。"),
        new("Already clearing: {0} removals still queued.", "已在清除：还有 {0} 项拆除在排队。"));
    public static readonly Counted Removing = new(new("Removing 1 broken defense.", "正在拆除 {0} 个损毁的防御设施。"), new("Removing {0} broken defenses.", "正在拆除 {0} 个损毁的防御设施。"));
    public static readonly Counted RemovingMore = new(
        new("Removing 1 broken defense, {1} more already queued.", "正在拆除 {0} 个损毁的防御设施，另有 {1} 个已在队列中。"),
        new("Removing {0} broken defenses, {1} more already queued.", "正在拆除 {0} 个损毁的防御设施，另有 {1} 个已在队列中。"));

    /// <summary>
    /// BeingRemoved, BeingRepaired, RefusedByQueue and ShortOfMaterials each begin with a count and
    /// end with a full stop. That makes each one a sentence of its own, which Sentences can join
    /// after a reply such as Repairing: "Repairing 3 defenses. 1 queued for repair, so kept." in
    /// English, and with no space between the sentences in Chinese.
    /// </summary>
    public static readonly Phrase BeingRemoved = new("{0} queued for removal, so not repaired.", "{0} 个已排队拆除，因此未修理。");
    public static readonly Phrase BeingRepaired = new("{0} queued for repair, so kept.", "{0} 个已排队修理，因此保留。");
    public static readonly Phrase RefusedByQueue = new("{0} refused by the game's queue.", "{0} 个被游戏的队列拒绝。");
    public static readonly Phrase ShortOfMaterials = new("{0} left for lack of materials: {1}.", "{0} 个因材料不足未修理：{1}。");

    /// <summary>
    /// ShortfallNamed and AndMore have no full stop and no capital letter of their own. They read
    /// only inside another sentence, for example in a slot such as the {1} of ShortOfMaterials.
    /// </summary>
    public static readonly Phrase ShortfallNamed = new("{0} needs {1}", "{0}还差{1}");
    public static readonly Phrase AndMore = new("and {0} more", "另有 {0} 个");
    public static readonly Phrase CantRepairCount = new("{0} can't be repaired right now.", "{0} 个现在无法修理。");
    /// <summary>
    /// The Why form appends a reason in {1} after a colon and closes with the stop itself. A reason
    /// placed there therefore needs no stop of its own.
    /// </summary>
    public static readonly Phrase CantRepairCountWhy = new("{0} can't be repaired right now: {1}.", "{0} 个现在无法修理：{1}。");
    public static readonly Phrase AlreadyQueuedRepair = new("{0} is already queued for repair.", "{0}已在修理队列中。");
    public static readonly Phrase QueuedForRemoval = new("{0} is queued for removal.", "{0}已排队等待拆除。");
    public static readonly Phrase NeedsNoRepair = new("{0} needs no repair.", "{0}不需要修理。");
    /// <summary>
    /// A lowercase, unstopped reason fills {1} here and in NotReady. With NoRepair this reads
    /// "Can't repair {0}: it has no repair." The Chinese text uses a full-width colon and full
    /// stop, and the reason phrases follow that too.
    /// </summary>
    public static readonly Phrase CantRepairWhy = new("Can't repair {0}: {1}.", "无法修理{0}：{1}。");
    public static readonly Phrase CantRepair = new("Can't repair {0} right now.", "现在无法修理{0}。");
    /// <summary>
    /// CantRepairShort takes the shortfall itself as {1} and supplies "needs"/"还差" in its own
    /// wording. Needs, further down, is the same wording for use without a name.
    /// </summary>
    public static readonly Phrase CantRepairShort = new("Can't repair {0}: needs {1}.", "无法修理{0}：还差{1}。");
    public static readonly Phrase AlreadyQueuedRemoval = new("{0} is already queued for removal.", "{0}已在拆除队列中。");
    public static readonly Phrase QueuedForRepair = new("{0} is queued for repair: let it finish or cancel it first.", "{0}已排队修理：请等它完成或先取消。");
    /// <summary>
    /// NotAllowed, Needs and RepairQueuedFirst begin with a capital but have no full stop. They
    /// differ from the lowercase reasons at the end of this block, which are shaped to follow a
    /// colon.
    /// </summary>
    public static readonly Phrase NotAllowed = new("The game would not allow it", "游戏不允许");
    public static readonly Phrase Needs = new("Needs {0}", "还差{0}");
    public static readonly Phrase RepairQueuedFirst = new("Repair queued: let it finish or cancel it first", "已排队修理：请等它完成或先取消");
    /// <summary>
    /// The count goes in {0} and the item in {1}. The English "more" has no word in the Chinese
    /// text: 3 and a name N give "3 more N" and "3 个N".
    /// </summary>
    public static readonly Phrase NeedItem = new("{0} more {1}", "{0} 个{1}");
    public static readonly Phrase OutOfStamina = new("Not enough stamina to start a repair (needs {0})", "精力不足，无法开始修理（需要 {0}）");
    public static readonly Phrase UnnamedItem = new("Item {0}", "物品 {0}");
    /// <summary>
    /// NoWorld, ReadFailed, NoRepair, CostUnreadable and CheckFailed are lowercase and unstopped so
    /// they fit after a colon. With NotReady, NoWorld reads "Can't manage defenses right now: the
    /// game world is not loaded." and "现在无法管理防御设施：游戏世界尚未载入。".
    /// </summary>
    public static readonly Phrase NoWorld = new("the game world is not loaded", "游戏世界尚未载入");
    public static readonly Phrase ReadFailed = new("the game could not be read, see BepInEx/defense-manager.log", "无法读取游戏，详见 BepInEx/defense-manager.log");
    public static readonly Phrase NoRepair = new("it has no repair", "它无法修理");
    public static readonly Phrase CostUnreadable = new("its repair cost could not be read", "无法读取它的修理费用");
    public static readonly Phrase CheckFailed = new("the game's repair check failed, see BepInEx/defense-manager.log", "游戏的修理检查出错，详见 BepInEx/defense-manager.log");

    public static readonly Phrase Source = new("Defense Manager", "防御管理");
    public static readonly Phrase Failed = new("Defense Manager failed, see BepInEx/defense-manager.log.", "Defense Manager 出错，详见 BepInEx/defense-manager.log。");
    /// <summary>
    /// NoSave, Unreadable, NoGame, NoSwitch and NotSaved are complete sentences with their own
    /// stop, so they are shown as they stand.
    /// </summary>
    public static readonly Phrase NoSave = new("Power settings are kept per save, and this game has no save yet. Save the game first.", "供电设置按存档保存，而这局游戏还没有存档。请先保存游戏。");
    public static readonly Phrase Unreadable = new("The power settings file could not be read, so nothing was changed. See BepInEx/defense-manager.log.", "无法读取供电设置文件，因此没有做任何更改。详见 BepInEx/defense-manager.log。");
    public static readonly Phrase NoGame = new("Load a game first.", "请先载入游戏。");
    public static readonly Phrase NoSwitch = new("That defense has no power switch.", "这个防御设施没有电源开关。");
    public static readonly Phrase NotSaved = new("It could not be written to the settings file, so it lasts until the game is closed.", "设置无法写入设置文件，只在关闭游戏前有效。");
    /// <summary>
    /// {1} takes a mode phrase such as WaveOnly, which gives "{0} set to Wave only." and
    /// "{0}已设为仅尸潮。". DefenseFollowsType wraps the same mode phrase in brackets, full-width ones in
    /// Chinese.
    /// </summary>
    public static readonly Phrase DefenseSet = new("{0} set to {1}.", "{0}已设为{1}。");
    public static readonly Phrase DefenseFollowsType = new("{0} now follows its type setting ({1}).", "{0}现在跟随类型设置（{1}）。");
    /// <summary>
    /// {0} here is a type of defense, as in the Page texts under everyType and sameAsType.
    /// </summary>
    public static readonly Phrase TypeSet = new("Every {0} set to {1}.", "所有{0}已设为{1}。");
    public static readonly Phrase TypeFollowsGlobal = new("Every {0} now follows the global setting ({1}).", "所有{0}现在跟随全局设置（{1}）。");
    /// <summary>
    /// The four mode names are used in two places: inside the sentences above and, through the mode
    /// keys in Page, on the page itself. Editing one changes both. Only the first word is
    /// capitalized, so they read naturally inside a sentence.
    /// </summary>
    public static readonly Phrase AlwaysOn = new("Always on", "常开");
    public static readonly Phrase WaveOnly = new("Wave only", "仅尸潮");
    public static readonly Phrase Proximity = new("Proximity", "僵尸靠近");
    public static readonly Phrase GameDefault = new("Default", "默认");
    public static readonly Phrase Saved = new("Setting saved.", "设置已保存。");
    /// <summary>
    /// This sentence goes with the Page text under setRateDesc, which says the attack rate takes
    /// effect at the next game start.
    /// </summary>
    public static readonly Phrase SavedAtRestart = new("Setting saved. It takes effect at the next game start.", "设置已保存，下次启动游戏时生效。");

    /// <summary>
    /// Everything the page asks for, by the key script.js reads it through.
    /// </summary>
    public static readonly IReadOnlyList<(string Key, Phrase Phrase)> Page =
    [
        ("broken", new Phrase("Broken", "损毁")),
        ("damaged", new Phrase("Damaged", "受损")),
        ("intact", new Phrase("Intact", "完好")),
        ("repairQueued", new Phrase("Repair queued", "已排队修理")),
        ("removeQueued", new Phrase("Removal queued", "已排队拆除")),
        ("repairAll", new Phrase("Repair all ({0})", "全部修理（{0}）")),
        ("clearAll", new Phrase("Clear all broken ({0})", "清除全部损毁（{0}）")),
        ("empty", new Phrase("No traps or barricades outside your home yet.", "家外面还没有陷阱或路障。")),
        ("unmanaged", new Phrase("Not switched while broken or not working", "损毁或不工作时不切换")),
        ("repair", new Phrase("Repair", "修理")),
        ("remove", new Phrase("Remove", "拆除")),
        ("escClose", new Phrase("Esc to close", "按 Esc 关闭")),
        ("tip", new Phrase("Repair or remove your outdoor defenses", "修理或拆除你的室外防御设施")),
        ("defenseList", new Phrase("Defense list", "防御列表")),
        ("defenseListKey", new Phrase("Defense list ({0})", "防御列表（{0}）")),
        ("title", new Phrase("DEFENSES", "防御设施")),
        ("placed", new Phrase("{0} placed, {1} of {2} squares yours", "已放置 {0} 个，{2} 格中 {1} 格属于你")),
        ("placedOnly", new Phrase("{0} placed", "已放置 {0} 个")),
        ("tabYard", new Phrase("Yard", "空地")),
        ("tabPower", new Phrase("Power", "供电")),
        ("tabSettings", new Phrase("Settings", "设置")),
        ("house", new Phrase("House", "房屋")),
        ("hint", new Phrase("Click a defense, a row number or a square", "点击防御设施、行号或格子")),
        ("window", new Phrase("Window", "窗户")),
        ("door", new Phrase("Door", "门")),
        ("road", new Phrase("Road side", "道路一侧")),
        ("offGridLabel", new Phrase("Not on the grid", "不在格子上")),
        ("legEmpty", new Phrase("Yours, empty", "你的空格")),
        ("legBuy", new Phrase("Not yours yet (Survival Points)", "尚未解锁（生存点）")),
        ("needsRepair", new Phrase("Needs repair", "需要修理")),
        ("shortOf", new Phrase("Not enough for every repair: {0}", "材料不够全部修理：{0}")),
        ("queuedCount", new Phrase("{0} queued", "{0} 个已排队")),
        ("allGood", new Phrase("All good", "一切正常")),
        ("nothingNeeds", new Phrase("Nothing needs repair.", "没有需要修理的防御设施。")),
        ("back", new Phrase("< Back to repairs", "< 返回修理列表")),
        ("where", new Phrase("Row {0}, square {1}", "第 {0} 行，第 {1} 格")),
        ("offGrid", new Phrase("Not on the yard grid", "不在空地格子上")),
        ("condition", new Phrase("Condition", "耐久")),
        ("nothingToRepair", new Phrase("Nothing to repair", "无需修理")),
        ("onNow", new Phrase("On now", "当前通电")),
        ("offNow", new Phrase("Off now", "当前断电")),
        ("sameAsType", new Phrase("Same as every {0} ({1})", "与所有{0}相同（{1}）")),
        ("row", new Phrase("Row {0}", "第 {0} 行")),
        ("againstHouse", new Phrase("Against the house", "紧贴房屋")),
        ("rowOut1", new Phrase("1 row out from the house", "离房屋 1 行")),
        ("rowsOut", new Phrase("{0} rows out from the house", "离房屋 {0} 行")),
        ("rowInfo", new Phrase("Defenses: {0}. Squares yours: {1} of {2}.", "防御设施：{0} 个。属于你的格子：{2} 格中 {1} 格。")),
        ("rowPrice", new Phrase("The other squares cost {0} Survival Points each.", "其余格子每格需要 {0} 生存点。")),
        ("repairRow", new Phrase("Repair row {0} ({1})", "修理第 {0} 行（{1}）")),
        ("emptySquare", new Phrase("Empty square", "空格")),
        ("notYours", new Phrase("Not yours yet", "尚未解锁")),
        ("buildHere", new Phrase("Build a defense here from the Layout screen.", "可在「规划模式」中在这里建造防御设施。")),
        ("installHere", new Phrase("Install a packed defense here:", "在这里安装已打包的防御设施：")),
        ("install", new Phrase("Install", "安装")),
        ("inYard", new Phrase("{0} in the yard", "院子里 {0} 个")),
        ("inBank", new Phrase("{0} in Package Bank", "Package Bank 中 {0} 个")),
        ("noPackages", new Phrase("No defense packages in the yard or in Package Bank.", "院子里和 Package Bank 中都没有防御设施包裹。")),
        ("unlockFor", new Phrase("Unlock it from the Layout screen for {0} Survival Points.", "可在「规划模式」中花费 {0} 生存点解锁。")),
        ("everyType", new Phrase("Every {0}", "所有{0}")),
        ("global", new Phrase("Global ({0})", "全局（{0}）")),
        ("ownList", new Phrase("Set on their own", "单独设置")),
        ("followType", new Phrase("Follow the type", "跟随类型")),
        ("noneOwn", new Phrase("None. Pick one in the Yard tab to set it alone.", "无。在「空地」标签中选中一个即可单独设置。")),
        ("noPower", new Phrase("No powered defenses yet.", "还没有用电的防御设施。")),
        ("powerNote", new Phrase(
            "Wave only: on during waves and while zombies are at the base. Proximity: on while a zombie is in range. Always on: never turns off. Default: the game's own power switch decides.",
            "仅尸潮：尸潮期间以及基地有僵尸时开启。僵尸靠近：有僵尸在范围内时开启。常开：始终开启。默认：由游戏自身的电源开关决定。")),
        ("modeWaveOnly", WaveOnly),
        ("modeProximity", Proximity),
        ("modeAlwaysOn", AlwaysOn),
        ("modeDefault", GameDefault),
        ("setControls", new Phrase("Controls", "控制")),
        ("setCombat", new Phrase("Combat", "战斗")),
        ("setKey", new Phrase("Open the panel", "打开面板")),
        ("setKeyDesc", new Phrase("Key that opens and closes this window.", "打开和关闭此窗口的按键。")),
        ("keyNone", new Phrase("None", "无")),
        ("setLayout", new Phrase("Layout screen buttons", "「规划模式」按钮")),
        ("setLayoutDesc", new Phrase("Show Repair all, Clear all broken and Defense list on the Layout screen.", "在「规划模式」界面显示「全部修理」「清除全部损毁」「防御列表」按钮。")),
        ("setMode", new Phrase("Default power mode", "默认供电模式")),
        ("setModeDesc", new Phrase("Mode for powered defenses with no setting of their own.", "没有单独设置的用电防御设施所用的模式。")),
        ("setRange", new Phrase("Proximity range", "靠近范围")),
        ("setRangeDesc", new Phrase("How close a zombie must come to turn a Proximity defense on, 1 to 100 meters.", "僵尸进入多少米内时开启设为「僵尸靠近」的防御设施，1 到 100 米。")),
        ("meters", new Phrase("{0} m", "{0} 米")),
        ("setCrawler", new Phrase("Crawler dodge chance", "「爬行者丧尸」闪避概率")),
        ("setCrawlerDesc", new Phrase("Chance a Crawler Zombie dodges a Mechanical Chainsaw hit. The base game has 100%.", "「爬行者丧尸」闪避「机械电锯」攻击的概率。原版游戏为 100%。")),
        ("setArmored", new Phrase("Armored crawler dodge chance", "「重甲爬行者丧尸」闪避概率")),
        ("setArmoredDesc", new Phrase("Chance an Armored Crawler Zombie dodges a Mechanical Chainsaw hit. The base game has 100%.", "「重甲爬行者丧尸」闪避「机械电锯」攻击的概率。原版游戏为 100%。")),
        ("setRate", new Phrase("Device attack rate", "防御设施攻击频率")),
        ("setRateDesc", new Phrase("How often defense devices strike, 0.25 to 10. Takes effect at the next game start.", "防御设施攻击的频率，0.25 到 10。下次启动游戏时生效。")),
        ("setWaves", new Phrase("Work during waves", "尸潮期间操作")),
        ("setWavesDesc", new Phrase("Repair, remove, install and move defenses while a zombie wave is on. The base game locks them until it ends.", "尸潮进行时也可修理、拆除、安装和移动防御设施。原版游戏在尸潮结束前禁止这些操作。")),
        ("setUnlocks", new Phrase("Unlocks", "提前解锁")),
        ("setDoors", new Phrase("Door upgrades from day one", "第一天起解锁门的升级")),
        ("setDoorsDesc", new Phrase("Advanced Repair and Advanced Reinforce on doors, with their recipes, from the first day of a story run. The base game gives them on days 2 and 5.", "剧情模式第一天起即可对门使用「高级修理」「高级加固」，并获得对应配方。原版游戏在第 2 天和第 5 天提供。")),
        ("setWindows", new Phrase("Window upgrades from day one", "第一天起解锁窗户的升级")),
        ("setWindowsDesc", new Phrase("Advanced Repair, Advanced Reinforce and Reinforce Window on windows, with their recipes, from the first day of a story run. The base game gives them on days 13 and 14.", "剧情模式第一天起即可对窗户使用「高级修理」「高级加固」「加固窗户」，并获得对应配方。原版游戏在第 13 天和第 14 天提供。")),
        ("setForts", new Phrase("Reinforce Fortifications from day one", "第一天起解锁「强化加固」")),
        ("setFortsDesc", new Phrase("Reinforce Fortifications on doors and windows, with its recipe, from the first day of a story run. The base game gives it on day 54.", "剧情模式第一天起即可对门窗使用「强化加固」，并获得对应配方。原版游戏在第 54 天提供。")),
        ("keyClose", new Phrase("{0} or Esc to close", "按 {0} 或 Esc 关闭")),
        ("noSettings", new Phrase("Settings are not available right now.", "现在无法读取设置。")),
    ];

    // ---------------------------------------------------------------
    // The counted sentences, kept together.
    // ---------------------------------------------------------------

    public static IReadOnlyList<Counted> Counts { get; } =
    [
        AlreadyRepairing, Repairing, RepairingMore,
        AlreadyClearing, Removing, RemovingMore,
    ];

    /// <summary>
    /// Every distinct Phrase, counted forms included.
    /// </summary>
    public static IReadOnlyList<Phrase> All { get; } = Collect();
}
