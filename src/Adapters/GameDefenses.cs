/*
 * Reads the home base's defences from the running game, and queues, starts and installs work on
 * them for the player. Each survey gathers in one pass the defences, their repair costs and
 * refusal reasons, materials, stamina, yard load and stored packages. Config-derived facts go into
 * caches keyed on the config object, the language and the icon index. The survey also records
 * which action ids each defence uses, so TryQueue only works for defences seen in the latest Read.
 * Queued actions then run through TryStart. Every game call is wrapped so that a failure returns a
 * neutral result, and each kind of failure is logged once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DefenseManager.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using Material = DefenseManager.Core.Material;
using T = DefenseManager.Core.Texts;

namespace DefenseManager.Adapters;

/// <summary>
/// Implements IDefenseGame on live game objects. It holds per-session caches and the failure log,
/// so one instance is meant to serve repeated reads.
/// </summary>
internal sealed class GameDefenses : IDefenseGame
{
    internal const int DefenseSlot = 10;
    private const int RepairFunc = 9121;
    private const int DefaultRemoveFunc = 299;
    private const int DefaultRepairAction = 9121;
    private const int DefaultRemoveAction = 199;
    private const AttrName StaminaAttribute = (AttrName)3;

    /// <summary>
    /// Shared empty cost, used for full-health defences and for refused repairs, so those cases
    /// allocate nothing.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, int> NoCost = new Dictionary<int, int>();
    private static readonly Func<Task<(IconIndex Index, string Source)>> ScanIcons = WebIcons.StartScan;

    /// <summary>
    /// Per-config facts about a defence. RepairConditionSetId is 0 when the row has no repair
    /// function. The action ids fall back to the class defaults when the function row lists none.
    /// </summary>
    private sealed record FurnitureFacts(
        string Name, string Icon, bool IsElectrical,
        bool HasRepair, int RepairConditionSetId, int RepairAction, int RemoveAction);

    private sealed record ItemFacts(string Name, string Icon);

    private readonly Action<string> _log;
    private readonly IconLoad _icons;
    private readonly GameYard _yard;
    /// <summary>
    /// Stamina requirement read from config, kept until the furniture cache reports a new key; null
    /// means it is not read yet.
    /// </summary>
    private int? _staminaRule;
    private BattleLogicWorld _world;
    /// <summary>
    /// Defence instance id to the (repair, remove) action ids found in the latest survey. It is
    /// cleared at the start of each survey, so ids from older reads stop being queueable.
    /// </summary>
    private readonly Dictionary<long, (int Action, int Remove)> _actions = new();
    /// <summary>
    /// Starts at -1 so the first survey always logs its count, even when the count is 0.
    /// </summary>
    private int _loggedDefenseCount = -1;
    /// <summary>
    /// Both row caches follow the same TableKey, so a new config object, language or icon index
    /// brings fresh names and icons.
    /// </summary>
    private readonly RowCache<TableKey, FurnitureFacts> _furniture = new();
    private readonly RowCache<TableKey, ItemFacts> _items = new();
    // One line per kind of failure.
    private readonly HashSet<string> _reportedFailures = new();

    public GameDefenses(Action<string> log)
    {
        _log = log;
        _icons = new IconLoad(log);
        _yard = new GameYard(log);
    }

    /// <summary>
    /// Localised messages are picked on each access, so a language switch in the game shows at
    /// once.
    /// </summary>
    private static string NoWorld => T.NoWorld.Pick(GameLanguage.IsChinese());
    private static string ReadFailed => T.ReadFailed.Pick(GameLanguage.IsChinese());
    private static string NoRepair => T.NoRepair.Pick(GameLanguage.IsChinese());
    private static string CostUnreadable => T.CostUnreadable.Pick(GameLanguage.IsChinese());
    private static string CheckFailed => T.CheckFailed.Pick(GameLanguage.IsChinese());

    /// <summary>
    /// Any exception during the survey becomes NotReady with a generic message instead of reaching
    /// the caller.
    /// </summary>
    public DefenseRead Read()
    {
        try { return ReadSurvey(); }
        catch (Exception ex) { ReportOnce("read", ex); return new DefenseRead.NotReady(ReadFailed); }
    }

    /// <summary>
    /// Adds one job for a defence to the leading role's action line without running it; TryStart
    /// runs the line. It returns false when there is no role or the defence was not in the latest
    /// survey.
    /// </summary>
    public bool TryQueue(Job job, long defenseId)
    {
        try
        {
            var role = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetLeadingRole();
            if (role is null || !_actions.TryGetValue(defenseId, out var actions)) return false;
            var action = job switch
            {
                Job.Repair => actions.Action,
                Job.Remove => actions.Remove,
                _ => throw new ArgumentOutOfRangeException(nameof(job), job, "unknown job"),
            };
            // The position and rotation passed are neutral values; the defence is identified only
            // by its id.
            role.AddLeadingRoleAction(action, defenseId, Vector3.zero, Quaternion.identity);
            _log($"lined up {job} of defense {defenseId} (action {action})");
            return true;
        }
        catch (Exception ex) { ReportOnce("queue", ex); return false; }
    }

    /// <summary>
    /// Runs the role's queued action line. If running it throws, the line is cleared so that
    /// half-started jobs are not left queued.
    /// </summary>
    public bool TryStart()
    {
        LeadingRole role = null;
        try
        {
            role = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetLeadingRole();
            if (role is null) return false;
            role.DoLeadingRoleActionCache();
            return true;
        }
        catch (Exception ex)
        {
            ReportOnce("start", ex);
            if (role is not null) ClearLine(role);
            return false;
        }
    }

    /// <summary>
    /// Reports whether a post-disaster game is loaded and whether the current map is the home map;
    /// any failure reads as NoGame.
    /// </summary>
    public Where Locate()
    {
        try
        {
            var game = LoadedGame();
            _world = game?.World;
            if (game is null) return Where.NoGame;
            return IsHome(game.Value.Agents) ? Where.HomeBase : Where.Expedition;
        }
        catch (Exception ex) { ReportOnce("game check", ex); return Where.NoGame; }
    }

    /// <summary>
    /// Builds a full Survey. The order matters: the action map is cleared before any defence is
    /// read, and the cache key is fixed before facts are looked up. Costs must exist before
    /// materials are gathered from them.
    /// </summary>
    private DefenseRead ReadSurvey()
    {
        var game = LoadedGame();
        if (game is null) return new DefenseRead.NoGame();
        (var world, ConfigManager config, var agents, var role) = game.Value;
        ActionManager actions = world._ActionManager;
        ConditionSetManager conditions = world._ConditionSetManager;
        if (actions is null || conditions is null) return new DefenseRead.NotReady(NoWorld);

        // Cleared here so that a defence that fails to read, or no longer exists, cannot be queued
        // with stale action ids.
        _actions.Clear();
        _icons.Start(ScanIcons);
        bool chinese = GameLanguage.IsChinese();
        // The config object's pointer stands in for its identity, so a reloaded config gives a new
        // key even when the language and icons are unchanged.
        var key = new TableKey(config.Pointer.ToInt64(), chinese, _icons.Current);
        // When Follow returns true for the furniture cache, the stamina rule is dropped too, since
        // it comes from the same config tables.
        if (_furniture.Follow(key)) _staminaRule = null;
        _items.Follow(key);
        List<Defense> defenses = ReadDefenses(agents, config, actions, conditions, world._PowerManager, role.InstanceId, key.Icons);
        Dictionary<int, Material> materials = ReadMaterials(config, defenses, key.Icons);
        // Waves count as locked only when the patch does not allow them and the wave manager says
        // they are locked; a missing wave manager reads as unlocked.
        bool waveLocked = !WaveLockPatch.AllowsWaves && world._TowerWaveManager?.IsWaveOperationLocked() == true;
        InstallPlanManager plans = world._InstallPlanManager;
        var survey = new Survey(defenses, PositionOf(role), materials, ReadQueueOnStart(role, actions),
            waveLocked, IsHome(agents), ReadStamina(config, role), chinese, _yard.Read(world, config, GamePower.ReadLoad(world)),
            ReadPackages(config, agents, role, plans, key.Icons), IsInstalling(plans));
        LogDefenseCount(defenses.Count);
        return new DefenseRead.Ready(survey);
    }

    /// <summary>
    /// Returns the bag id from OptionalBank unchanged. The log treats any value of 0 or less as no
    /// package.
    /// </summary>
    public long TakeOutOfBank(int configId)
    {
        long bagId = OptionalBank.TakeOut(configId, _log);
        _log(bagId > 0 ? $"took defense {configId} out of Package Bank as package {bagId}"
                       : $"Package Bank gave no package of defense {configId} ({bagId})");
        return bagId;
    }

    /// <summary>
    /// Tries to place a stored package on a square. The finally block always resets the pending bag
    /// id when it still holds ours, whether the install was accepted, refused or threw.
    /// </summary>
    public bool TryInstall(long bagId, string square)
    {
        InstallPlanManager plans = null;
        try
        {
            plans = GameSingleton.Existing<BattleLogicWorld>()?._InstallPlanManager;
            if (plans is null) return false;
            // The bag id goes into the pending field before the square is chosen. Acceptance is
            // judged afterwards from PendingInstallTargets rather than from the call itself.
            plans._PendingBagFurnitureId_k__BackingField = bagId;
            plans.OnSelectBuildingPos(square, Vector3.zero);
            var targets = plans.PendingInstallTargets;
            // Accepted only if the game now maps this exact bag to this exact square; a missing
            // map or a different square counts as refused.
            bool accepted = targets is not null && targets.TryGetValue(bagId, out var intended)
                            && intended == square;
            _log(accepted ? $"installing package {bagId} on {square}"
                          : $"the game would not install package {bagId} on {square}");
            return accepted;
        }
        catch (Exception ex) { ReportOnce("install", ex); return false; }
        finally { ClearPending(plans, bagId); }
    }

    // Clears only our own pending state.
    private void ClearPending(InstallPlanManager plans, long bagId)
    {
        // Leaves the field alone when another value has replaced ours, so a pending install
        // started elsewhere is not wiped.
        try { if (plans is not null && plans._PendingBagFurnitureId_k__BackingField == bagId) plans._PendingBagFurnitureId_k__BackingField = -1L; }
        catch (Exception ex) { ReportOnce("clear the pending install", ex); }
    }

    /// <summary>
    /// Collects stored defence packages lying in the yard and merges them with the banked ones.
    /// Packages already targeted for install are skipped, so they are not offered twice.
    /// </summary>
    private IReadOnlyList<DefensePackage> ReadPackages(
        ConfigManager config, AgentManager agents, LeadingRole role, InstallPlanManager plans,
        IconIndex icons)
    {
        var facts = new List<(int ConfigId, long AgentId)>();
        var placed = AgentTools.GetAgentComponent<BuildComponent>(role)?._PackagePointMap_k__BackingField;
        Il2CppSystem.Collections.Generic.Dictionary<long, string> pending = plans?.PendingInstallTargets;
        if (placed is not null)
        {
            var spots = placed.GetEnumerator();
            while (spots.MoveNext())
            {
                var spot = spots.Current;
                // Only points that PackageSpots counts as yard spots are kept.
                if (!PackageSpots.IsYardSpot(spot.Value)) continue;
                if (pending is not null && pending.ContainsKey(spot.Key)) continue;
                BagFurniture bag = agents.GetAgent(spot.Key)?.TryCast<BagFurniture>();
                // Agents that are not BagFurniture, and door boxes, are not defence packages, so
                // they are skipped.
                if (bag is null || bag._IsDoorBox_k__BackingField) continue;
                facts.Add((bag._FurnitureConfigId_k__BackingField, spot.Key));
            }
        }
        // Sorting by agent id keeps the list order stable between surveys, whatever order the
        // game's dictionary enumerates in.
        facts.Sort((a, b) => a.AgentId.CompareTo(b.AgentId));
        // The lookup returns null for config ids that are not defences, because FactsOf rejects
        // rows whose slot type is not DefenseSlot.
        return PackageSpots.Gather(facts, OptionalBank.Banked(_log), configId =>
        {
            FurnitureFacts f = FactsOf(config, configId, icons);
            return f is null ? null : (f.Name, f.Icon);
        });
    }

    /// <summary>
    /// Whether the game's Layout screen, where installs are planned, is open; a failure reads as
    /// not.
    /// </summary>
    public bool IsInLayout()
    {
        try { return GameSingleton.Existing<BattleLogicWorld>()?._InstallPlanManager?.IsPlanning == true; }
        catch (Exception ex) { ReportOnce("layout check", ex); return false; }
    }

    /// <summary>
    /// With nothing queued the line starts at once; otherwise the role either adds it behind the
    /// player's queued actions or puts it in their place.
    /// </summary>
    private static QueueOnStart ReadQueueOnStart(LeadingRole role, ActionManager actions) =>
        actions.GetQueueCount(role.InstanceId) == 0 ? QueueOnStart.StartsAtOnce
        : role.AppendsActionCache ? QueueOnStart.AppendsBehindPlayerActions
        : QueueOnStart.ReplacesPlayerActions;

    private bool IsInstalling(InstallPlanManager plans)
    {
        try { return plans?.IsInstallInProgress() ?? false; }
        catch (Exception ex) { ReportOnce("install check", ex); return false; }
    }

    /// <summary>
    /// Returns the world, config, agent manager and leading role only when all four exist and the
    /// world state check passes; otherwise it returns null.
    /// </summary>
    internal static
    (BattleLogicWorld World, ConfigManager Config, AgentManager Agents, LeadingRole Role)? LoadedGame()
    {
        var world = GameSingleton.Existing<BattleLogicWorld>();
        var config = GameSingleton.Existing<ConfigManager>();
        var agents = world?._AgentManager;
        var role = agents?.GetLeadingRole();
        return world is null || config is null || agents is null || role is null || !IsAfterDisaster(world) ? null : (world, config, agents, role);
    }

    /// <summary>
    /// True only when the time manager exists and its world state is MOON_COLLAPSE.
    /// </summary>
    private static bool IsAfterDisaster(BattleLogicWorld world)
    {
        GameTimeManager time = world._GameTimeManager;
        return time is not null && time.WorldStateType == WorldStateType.MOON_COLLAPSE;
    }

    /// <summary>
    /// Reads every living furniture in the defence slot. Each one is read in its own try, so a
    /// single failing defence is logged and dropped while the rest are still returned.
    /// </summary>
    private List<Defense> ReadDefenses(AgentManager agents, ConfigManager config, ActionManager actions,
        ConditionSetManager conditions, PowerManager power, long roleId, IconIndex icons)
    {
        Il2CppSystem.Collections.Generic.List<Furniture> list = agents.GetHomeFurnituresBySlotType(DefenseSlot);
        var defenses = new List<Defense>();
        for (var i = 0; list is not null && i < list.Count; i++)
        {
            Furniture furniture = list[i];
            if (furniture is null || furniture.IsDead) continue;
            try
            {
                Defense defense = ReadDefense(furniture, config, actions, conditions, power, roleId, icons);
                if (defense is not null) defenses.Add(defense);
            }
            catch (Exception ex) { ReportOnce("defense read", ex); }
        }
        return defenses;
    }

    /// <summary>
    /// Null when the furniture table is missing or has no row for the id.
    /// </summary>
    internal static Config_Furniture FurnitureRow(ConfigManager config, int configId) =>
        config._Config_Furniture_Dict is { } rows && rows.TryGetValue(configId, out Config_Furniture row) ? row : null;

    /// <summary>
    /// Returns null for furniture that is not a defence by config, or that has no durability
    /// component.
    /// </summary>
    private Defense ReadDefense(Furniture furniture, ConfigManager config, ActionManager actions,
        ConditionSetManager conditions, PowerManager power, long roleId, IconIndex icons)
    {
        var configId = furniture.AgentConfigId;
        FurnitureFacts facts = FactsOf(config, configId, icons);
        if (facts is null) return null;

        var durability = AgentTools.GetAgentComponent<FurnitureDurabilityComponent>(furniture);
        if (durability is null) return null; // a defense without one is given no bar

        var defenseId = furniture.InstanceId;
        var current = durability.CurrentDurability;
        // Cost is read only when the defence is damaged. For example, current 40 and max 100 pass
        // 60 missing points on to ReadRepair. A full defence, or max 0 or less, gets NoCost and no
        // refusal.
        var max = durability.MaxDurability;
        (var cost, var refused) = max <= 0 || current >= max
            ? (NoCost, null)
            : ReadRepair(furniture, config, conditions, facts, current, max);

        // Recorded before the Defense is built, so TryQueue can later look up the action ids this
        // defence uses.
        _actions[defenseId] = (facts.RepairAction, facts.RemoveAction);
        return new Defense(defenseId, configId, facts.Name, facts.Icon,
            current, max, durability.IsBrokenTowerDevice(), PositionOf(furniture),
            cost, refused,
            actions.HasActionInQueue(roleId, facts.RepairAction, defenseId),
            IsRemovalQueued(actions, roleId, defenseId, facts.RemoveAction),
            facts.IsElectrical ? ReadPower(furniture, power) : null);
    }

    /// <summary>
    /// A null result is cached as well, so a non-defence config id is not looked up again while the
    /// key stays the same.
    /// </summary>
    private FurnitureFacts FactsOf(ConfigManager config, int configId, IconIndex icons)
    {
        if (_furniture.TryGet(configId, out FurnitureFacts cached)) return cached;

        return _furniture.Add(configId, Read());

        FurnitureFacts Read()
        {
            Config_Furniture row = FurnitureRow(config, configId);
            // Rows from other slot types are rejected here; this is what keeps packages and names
            // limited to defences.
            if (row is null || row.SlotType != DefenseSlot) return null;

            // A defence counts as repairable only if its row lists RepairFunc among its functions.
            var hasRepair = Contains(row.FurnitureFunc, RepairFunc);
            Config_FurnitureFunc repair = hasRepair ? FurnitureFunc(config, RepairFunc) : null;
            // When the row gives no remove function, the default remove function is used; its
            // first action id, or DefaultRemoveAction, becomes the remove action.
            Config_FurnitureFunc remove =
                FurnitureFunc(config, First(row.RemoveFunc) ?? DefaultRemoveFunc);
            return new FurnitureFacts(NameOf(config, row, configId), icons.Resolve(row.ICON), row.IsElectrical,
                repair is not null, repair?.ConditionSetId ?? 0,
                First(repair?.ActionIds) ?? DefaultRepairAction,
                First(remove?.ActionIds) ?? DefaultRemoveAction);
        }
    }

    private static Config_FurnitureFunc FurnitureFunc(ConfigManager config, int funcId)
    {
        return config._Config_FurnitureFunc_Dict is { } rows
               && rows.TryGetValue(funcId, out Config_FurnitureFunc row) ? row : null;
    }

    /// <summary>
    /// Falls back in this order: the translated name key, the local name, the raw name, then a
    /// generic label with the id.
    /// </summary>
    internal static string NameOf(ConfigManager config, Config_Furniture row, int configId) =>
        Translate(config, row.Name) ?? NonEmpty(row.Name_Local) ?? NonEmpty(row.Name) ?? $"Defense {configId}";

    /// <summary>
    /// Called only for electrical defences. A failure is reported once and reads as not powered and
    /// not operational.
    /// </summary>
    private DefensePower ReadPower(Furniture furniture, PowerManager power)
    {
        try
        {
            TowerDeviceComponent device = AgentTools.GetAgentComponent<TowerDeviceComponent>(furniture);
            return new DefensePower(power?.IsConsumerOn(furniture.InstanceId) == true, device?.IsOperational() == true);
        }
        catch (Exception ex) { ReportOnce("power state", ex); return new DefensePower(false, false); }
    }

    /// <summary>
    /// The game may map the remove action to a different action based on world state, so both ids
    /// are checked in the queue. The second check is skipped when the mapped id is the same.
    /// </summary>
    private static bool IsRemovalQueued(ActionManager actions, long roleId, long defenseId, int removeAction)
    {
        var recycle = ActionManager.MapDemolishActionByWorldState(removeAction);
        return actions.HasActionInQueue(roleId, removeAction, defenseId)
               || (recycle != removeAction && actions.HasActionInQueue(roleId, recycle, defenseId));
    }

    /// <summary>
    /// Returns the cost and a refusal text; a null refusal means repair is allowed.
    /// </summary>
    private (IReadOnlyDictionary<int, int> Cost, string Refused) ReadRepair(
        Furniture furniture, ConfigManager config, ConditionSetManager conditions,
        FurnitureFacts facts, int current, int max)
    {
        // Without a repair function there is no cost, and the refusal is the NoRepair message.
        if (!facts.HasRepair) return (NoCost, NoRepair);

        IReadOnlyDictionary<int, int> cost = ReadCost(furniture, max - current, max);
        // A null cost means reading it threw; this is shown as CostUnreadable and is kept apart
        // from an empty cost.
        return cost is null
            ? (NoCost, CostUnreadable)
            : (cost, WhyRepairRefused(config, conditions, facts.RepairConditionSetId, furniture.InstanceId));
    }

    // A count of 0 or less is dropped.
    private IReadOnlyDictionary<int, int> ReadCost(Furniture furniture, int missing, int max)
    {
        // Yields an empty map when the game builds no cost, and null only when reading throws.
        // ReadRepair relies on that difference.
        try
        {
            TowerDeviceComponent device = AgentTools.GetAgentComponent<TowerDeviceComponent>(furniture);
            Il2CppSystem.Collections.Generic.Dictionary<int, int> raw =
                TowerRepairMaterial.BuildCost(furniture.AgentConfigId, device, missing, max);
            var cost = new Dictionary<int, int>();
            if (raw is null) return cost;
            foreach (var itemId in raw.Keys)
            {
                var count = raw[itemId];
                if (count > 0) cost[itemId] = count;
            }
            return cost;
        }
        catch (Exception ex) { ReportOnce("repair cost", ex); return null; }
    }

    /// <summary>
    /// A condition set id of 0 or less means no rule, so the repair is allowed. A thrown check
    /// yields the CheckFailed message.
    /// </summary>
    private string WhyRepairRefused(ConfigManager config, ConditionSetManager conditions, int conditionSetId, long defenseId)
    {
        if (conditionSetId <= 0) return null;
        try
        {
            if (conditions.CheckConditionSet(conditionSetId, defenseId, false)) return null;
            var why = conditions.CheckFurnitureFuncCondition(conditionSetId, defenseId).Item2;
            // When the reason is neither translatable nor non-blank, an empty string is returned
            // rather than null.
            return Translate(config, why) ?? NonEmpty(why) ?? "";
        }
        catch (Exception ex) { ReportOnce("repair check", ex); return CheckFailed; }
    }

    /// <summary>
    /// Returns null when config sets no stamina rule (0 or less), when the role has no attribute
    /// component, or when reading fails.
    /// </summary>
    private RepairStamina ReadStamina(ConfigManager config, LeadingRole role)
    {
        try
        {
            // The rule is read from config once and kept until the furniture cache reports a new
            // key.
            int rule = _staminaRule ??= ReadStaminaRule(config);
            var attributes = AgentTools.GetAgentComponent<AttributeComponent>(role);
            if (rule <= 0 || attributes is null) return null;
            // The value is read as a float or an int depending on IsSingle for the attribute.
            return new RepairStamina(
                attributes.IsSingle(StaminaAttribute)
                    ? attributes.GetTotalValue_Float(StaminaAttribute)
                    : attributes.GetTotalValue_Int(StaminaAttribute),
                rule);
        }
        catch (Exception ex) { ReportOnce("stamina", ex); return null; }
    }

    /// <summary>
    /// The rule comes from the condition set of the shared repair function, not from any single
    /// defence. A missing function, set or entry gives 0.
    /// </summary>
    private static int ReadStaminaRule(ConfigManager config)
    {
        var setId = FurnitureFunc(config, RepairFunc)?.ConditionSetId ?? 0;
        return setId > 0 && config._Config_ConditionSet_Dict is { } sets
                         && sets.TryGetValue(setId, out Config_ConditionSet set)
            ? StaminaRule(set)
            : 0;
    }

    /// <summary>
    /// AttriKey and Number are parallel lists. The walk stops at the shorter one and returns the
    /// Number beside the first key equal to the stamina attribute. If no key matches, it returns 0.
    /// </summary>
    private static int StaminaRule(Config_ConditionSet conditionSet)
    {
        var keys = conditionSet?.AttriKey;
        var numbers = conditionSet?.Number;
        for (var i = 0; keys is not null && numbers is not null && i < keys.Count && i < numbers.Count; i++)
        {
            if (keys[i] == (int)StaminaAttribute) return numbers[i];
        }
        return 0;
    }

    /// <summary>
    /// Builds one Material per distinct item id found in any defence's cost, with the available
    /// count read at survey time.
    /// </summary>
    private Dictionary<int, Material> ReadMaterials(ConfigManager config, List<Defense> defenses, IconIndex icons)
    {
        var materials = new Dictionary<int, Material>();
        foreach (Defense defense in defenses)
        {
            foreach (var itemId in defense.Cost.Keys)
            {
                // An item shared by several defences is looked up and counted only once.
                if (materials.ContainsKey(itemId)) continue;
                ItemFacts item = ItemOf(config, itemId, icons);
                materials[itemId] = new Material(item.Name, item.Icon, TowerRepairMaterial.CountAvailable(itemId));
            }
        }
        return materials;
    }

    private ItemFacts ItemOf(ConfigManager config, int itemId, IconIndex icons)
    {
        // A cached null entry is not trusted, so the row is read again.
        if (_items.TryGet(itemId, out ItemFacts cached) && cached is not null) return cached;

        Config_Item item = config._Config_Item_Dict is { } rows && rows.TryGetValue(itemId, out Config_Item row) ? row : null;
        // The name falls back from the translated key to the local name, the raw name, and finally
        // a generic label with the id. A missing row goes straight to the label.
        string name = (item is null
                          ? null
                          : Translate(config, item.ItemName) ?? NonEmpty(item.ItemName_Local) ?? NonEmpty(item.ItemName))
                      ?? $"Item {itemId}";
        // WebIcon is preferred over Icon; blank values are skipped before the icon index resolves
        // them.
        var facts = new ItemFacts(name, icons.Resolve(NonEmpty(item?.WebIcon) ?? NonEmpty(item?.Icon)));
        _items.Add(itemId, facts);
        return facts;
    }

    /// <summary>
    /// Any failure while checking the home map reads as away from home.
    /// </summary>
    private bool IsHome(AgentManager agents)
    {
        try { return agents.IsHomeMap(ExploreSearchStateManager.GetCurrentMapId()); }
        catch (Exception ex) { ReportOnce("home check", ex); return false; }
    }

    /// <summary>
    /// An agent without a transform is placed at the origin.
    /// </summary>
    internal static Spot PositionOf(BaseAgent agent)
    {
        TransformComponent transform = AgentTools.GetAgentComponent<TransformComponent>(agent);
        if (transform is null) return new Spot(0d, 0d, 0d);
        Vector3 position = transform.Position;
        return new Spot(position.x, position.y, position.z);
    }

    private void LogDefenseCount(int count)
    {
        // Logs only when the count changes, so repeated surveys of the same base do not flood the
        // log.
        if (count == _loggedDefenseCount) return;
        _loggedDefenseCount = count;
        _log($"{count} outdoor defenses at home");
    }

    /// <summary>
    /// Clears the role's action line. Errors are swallowed here because this already runs on the
    /// failure path of TryStart.
    /// </summary>
    private void ClearLine(LeadingRole role)
    {
        try { role.ClearLeadingRoleActionCache(); }
        catch (Exception ex) { ReportOnce("clear line", ex); }
    }

    /// <summary>
    /// Null for a missing or empty list, so callers can fall back with ??.
    /// </summary>
    private static int? First(Il2CppSystem.Collections.Generic.List<int> ids) =>
        ids is null || ids.Count <= 0 ? null : ids[0];

    private static bool Contains(Il2CppSystem.Collections.Generic.List<int> ids, int wanted)
    {
        for (var i = 0; ids is not null && i < ids.Count; i++)
        {
            if (ids[i] == wanted) return true;
        }
        return false;
    }

    private static string Translate(ConfigManager config, string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        string text = config.GetLocalTxt(key);
        // A result equal to the key counts as no translation, so the caller moves on to its next
        // fallback.
        return !string.IsNullOrEmpty(text) && text != key ? text : null;
    }

    /// <summary>
    /// Blank or whitespace text becomes null, so it joins the ?? fallback chains.
    /// </summary>
    private static string NonEmpty(string text) => string.IsNullOrWhiteSpace(text) ? null : text;

    /// <summary>
    /// The operation label is the key. After the first failure of a kind, later failures of that
    /// kind are silent for the life of this instance.
    /// </summary>
    private void ReportOnce(string operation, Exception ex)
    {
        if (!_reportedFailures.Add(operation)) return;
        _log($"{operation} failed (each kind reported once): {ex}");
    }
}
