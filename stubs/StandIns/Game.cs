/*
 * Stand-in for the game: its singletons, config tables, battle world, managers, agents and
 * components, and its web UI layer, under the namespaces the plugin imports. Plain data with the
 * obvious behaviour: a queued action is in the queue, a switched consumer is on, a given tag is
 * held. World (World.cs) fills it from a world file. The methods the plugin patches are not
 * inlined, so Harmony's patches take.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using static System.Collections.Generic.CollectionExtensions;
using GameCore.HotUpdate.Battle.Logic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

namespace GameCore.HotUpdate
{
    public class BaseSingleton<T> : Il2CppObjectBase where T : BaseSingleton<T>, new()
    {
        private static T _instance;

        public static bool IsInstanceCreated => _instance != null;

        /// <summary>Made on first use, as the game's singletons are.</summary>
        public static T Instance => _instance ??= new T();

        internal static void Use(T instance) => _instance = instance;
    }

    public enum AttrName { Stamina = 3 }

    public enum WorldStateType { Editor, Normal, MOON_COLLAPSE }

    public enum GameMode { Adventure, Sandbox }

    public sealed class SettingManager : BaseSingleton<SettingManager>
    {
        public string Language = "en";
        public bool IsChinese() => Language == "zh";
    }

    public sealed class GameSaveManager : BaseSingleton<GameSaveManager>
    {
        public GameSave gameSave;
    }

    public sealed class GameSave : Il2CppObjectBase
    {
        /// <summary>The save file's name; null until the game is saved for the first time.</summary>
        public string SaveName;
        public bool EndlessActive;
        public int ChallengeTargetId;
    }

    public sealed class ConfigManager : BaseSingleton<ConfigManager>
    {
        public Dictionary<int, Config_Furniture> _Config_Furniture_Dict = new();
        public Dictionary<int, Config_FurnitureFunc> _Config_FurnitureFunc_Dict = new();
        public Dictionary<int, Config_ConditionSet> _Config_ConditionSet_Dict = new();
        public Dictionary<int, Config_Item> _Config_Item_Dict = new();
        public Dictionary<int, Config_MapSlot> _Config_MapSlot_Dict = new();
        public System.Collections.Generic.Dictionary<string, Config_GlobalSetting> GlobalSettings = new();
        public System.Collections.Generic.Dictionary<int, Config_ProductionList> ProductionLists = new();
        public System.Collections.Generic.Dictionary<string, string> Texts = new();
        public CustomCache customCache = new();

        /// <summary>The translation of a text key, or the key itself when there is none.</summary>
        public string GetLocalTxt(string key) => Texts.TryGetValue(key, out var text) ? text : key;

        public Config_GlobalSetting TryGet_Config_GlobalSetting(string id) => GlobalSettings.GetValueOrDefault(id);

        public Config_ProductionList Get_Config_ProductionList(int id) => ProductionLists.GetValueOrDefault(id);
    }

    public sealed class CustomCache
    {
        public MapConfig MapConfig = new();
    }

    public sealed class MapConfig
    {
        public Dictionary<string, Vector3> BuildingNodeMap = new();
    }

    public sealed class Config_Furniture
    {
        public string Name, Name_Local, ICON;
        public int SlotType;
        public bool IsElectrical;
        public List<int> FurnitureFunc = new(), RemoveFunc = new();
        /// <summary>Items a full repair costs; a partial one costs its share, rounded up.</summary>
        public System.Collections.Generic.Dictionary<int, int> RepairMaterials = new();
        public float AttackInterval = 1f, WreckInterval = 1f;
    }

    public sealed class Config_FurnitureFunc
    {
        public int ConditionSetId;
        public List<int> ActionIds = new();
    }

    public sealed class Config_ConditionSet
    {
        public List<int> AttriKey = new(), Number = new();
        /// <summary>A tag the player must hold, and the text key of the reason when not.</summary>
        public string NeedTag, Tips;
    }

    public sealed class Config_Item
    {
        public string ItemName, ItemName_Local, Icon, WebIcon;
    }

    public sealed class Config_MapSlot
    {
        public string Name, UnlockTag;
        public int Type, TowerRow;
    }

    public sealed class Config_GlobalSetting
    {
        public int Params1;
        public string Params3;
    }

    public sealed class Config_ProductionList
    {
        public int Id;
    }

    public static class ExploreSearchStateManager
    {
        public static int CurrentMapId;
        public static int GetCurrentMapId() => CurrentMapId;
    }
}

namespace GameCore.HotUpdate.Battle
{
    public sealed class BattleMain : BaseSingleton<BattleMain>
    {
        public bool _IsLoadingFinished;
        public bool IsGameOver;
    }
}

namespace GameCore.HotUpdate.Battle.Logic
{
    public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
    {
        public AgentManager _AgentManager = new();
        public ActionManager _ActionManager = new();
        public ConditionSetManager _ConditionSetManager = new();
        public PowerManager _PowerManager = new();
        public TowerWaveManager _TowerWaveManager = new();
        public InstallPlanManager _InstallPlanManager = new();
        public GameTimeManager _GameTimeManager = new();
        public TagManager _TagManager = new();
        public ToolTableManager _ToolTableManager = new();
        public DynamicEventManager _DynamicEventManager = new();
        public bool IsUpdate = true;
        public GameMode GameModeKey;
    }

    public class BaseAgent : Il2CppObjectBase
    {
        public long _InstanceId_k__BackingField;
        public int _AgentConfigId_k__BackingField;
        public bool _IsDead_k__BackingField;
        public System.Collections.Generic.List<object> Components = new();
        public long InstanceId => _InstanceId_k__BackingField;
        public int AgentConfigId => _AgentConfigId_k__BackingField;
        public bool IsDead => _IsDead_k__BackingField;
    }

    public class Furniture : BaseAgent;

    public sealed class BagFurniture : BaseAgent
    {
        public int _FurnitureConfigId_k__BackingField;
        public bool _IsDoorBox_k__BackingField;
    }

    public sealed class LeadingRole : BaseAgent
    {
        private readonly System.Collections.Generic.List<(int Action, long Target)> _cache = new();

        /// <summary>Whether starting the line adds it behind the queued actions or in their place.</summary>
        public bool AppendsActionCache;

        public void AddLeadingRoleAction(int actionId, long targetId, Vector3 position, Quaternion rotation) =>
            _cache.Add((actionId, targetId));

        public void DoLeadingRoleActionCache()
        {
            var queue = BaseSingleton<BattleLogicWorld>.Instance._ActionManager.QueueOf(InstanceId);
            if (!AppendsActionCache) queue.Clear();
            queue.AddRange(_cache);
            _cache.Clear();
        }

        public void ClearLeadingRoleActionCache() => _cache.Clear();
    }

    public sealed class AgentManager
    {
        public const int HomeMapId = 1;
        public System.Collections.Generic.Dictionary<long, BaseAgent> Agents = new();
        public LeadingRole Leader;

        public LeadingRole GetLeadingRole() => Leader;
        public BaseAgent GetAgent(long id) => Agents.GetValueOrDefault(id);
        public bool IsHomeMap(int mapId) => mapId == HomeMapId;

        public List<Furniture> GetHomeFurnituresBySlotType(int slotType)
        {
            var rows = BaseSingleton<ConfigManager>.Instance._Config_Furniture_Dict;
            return new List<Furniture>(Agents.Values.OfType<Furniture>()
                .Where(f => rows.TryGetValue(f.AgentConfigId, out var row) && row.SlotType == slotType));
        }
    }

    public static class AgentTools
    {
        public static T GetAgentComponent<T>(BaseAgent agent) where T : class => agent?.Components.OfType<T>().FirstOrDefault();
    }

    public sealed class TransformComponent
    {
        public Vector3 Position;
    }

    public sealed class FurnitureDurabilityComponent
    {
        public int CurrentDurability, MaxDurability;
        public bool IsBrokenTowerDevice() => CurrentDurability <= 0;
    }

    public sealed class TowerDeviceComponent
    {
        public float _AttackIntervalSeconds_k__BackingField, _CurrentIntervalSeconds_k__BackingField, _WreckIntervalSeconds_k__BackingField;
        public bool Operational = true;
        public Config_Furniture Row;

        public bool IsOperational() => Operational;

        /// <summary>Sets the device's intervals from its config row, as the game does when it starts a device.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInit()
        {
            _AttackIntervalSeconds_k__BackingField = Row.AttackInterval;
            _CurrentIntervalSeconds_k__BackingField = Row.AttackInterval;
            _WreckIntervalSeconds_k__BackingField = Row.WreckInterval;
        }
    }

    public sealed class BuildComponent
    {
        /// <summary>Package bag id to the yard node it lies on.</summary>
        public Dictionary<long, string> _PackagePointMap_k__BackingField = new();
    }

    public sealed class AttributeComponent
    {
        public System.Collections.Generic.Dictionary<AttrName, float> Values = new();
        public bool IsSingle(AttrName attr) => false;
        public float GetTotalValue_Float(AttrName attr) => Values.GetValueOrDefault(attr);
        public int GetTotalValue_Int(AttrName attr) => (int)Values.GetValueOrDefault(attr);
    }

    public sealed class ActionManager
    {
        private readonly System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<(int Action, long Target)>> _queues = new();

        public System.Collections.Generic.List<(int Action, long Target)> QueueOf(long roleId) =>
            _queues.TryGetValue(roleId, out var queue) ? queue : _queues[roleId] = new();

        public int GetQueueCount(long roleId) => QueueOf(roleId).Count;

        public bool HasActionInQueue(long roleId, int actionId, long targetId) => QueueOf(roleId).Contains((actionId, targetId));

        /// <summary>After the disaster, demolishing is the same action as ever here.</summary>
        public static int MapDemolishActionByWorldState(int actionId) => actionId;
    }

    public sealed class ConditionSetManager
    {
        /// <summary>Whether the set's conditions hold; attribute rules are left to the caller here.</summary>
        public bool CheckConditionSet(int setId, long targetId, bool checkAttributes) =>
            CheckFurnitureFuncCondition(setId, targetId).Item1;

        /// <summary>Whether the player holds the tag the set needs, and the reason's text key when not.</summary>
        public (bool, string) CheckFurnitureFuncCondition(int setId, long targetId)
        {
            var set = BaseSingleton<ConfigManager>.Instance._Config_ConditionSet_Dict.GetValueOrDefault(setId);
            var held = set?.NeedTag == null || BaseSingleton<BattleLogicWorld>.Instance._TagManager.HasTag(set.NeedTag);
            return (held, held ? "" : set.Tips);
        }
    }

    public sealed class PowerManager
    {
        public System.Collections.Generic.Dictionary<long, bool> Consumers = new();
        public bool IsLocked;

        public bool IsConsumerOn(long id) => Consumers.GetValueOrDefault(id);

        public void SetConsumerSwitch(long id, bool isOn)
        {
            if (!IsLocked && Consumers.ContainsKey(id)) Consumers[id] = isOn;
        }
    }

    public sealed class TowerWaveManager
    {
        public bool WaveActive;
        public List<long> aliveZombieIds = new();

        public bool IsWaveActive() => WaveActive;

        /// <summary>The player's work on defenses waits while a wave is on.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsWaveOperationLocked() => WaveActive;
    }

    public sealed class InstallPlanManager
    {
        public long _PendingBagFurnitureId_k__BackingField = -1;
        public Dictionary<long, string> PendingInstallTargets = new();
        /// <summary>Whether the Layout screen, where installs are planned, is open.</summary>
        public bool IsPlanning;

        public bool IsInstallInProgress() => PendingInstallTargets.Count > 0;

        /// <summary>Plans the pending bag onto the chosen square, unless a wave locks work or the square is planned.</summary>
        public void OnSelectBuildingPos(string pos, Vector3 point)
        {
            var world = BaseSingleton<BattleLogicWorld>.Instance;
            var bag = _PendingBagFurnitureId_k__BackingField;
            if (bag < 0 || world._AgentManager.GetAgent(bag) is not BagFurniture) return;
            if (world._TowerWaveManager.IsWaveOperationLocked() || PendingInstallTargets.ContainsValue(pos)) return;
            PendingInstallTargets[bag] = pos;
        }
    }

    public sealed class GameTimeManager
    {
        public WorldStateType WorldStateType = WorldStateType.MOON_COLLAPSE;
        public int TotalSeconds;
        public int GetTotalSeconds() => TotalSeconds;
    }

    public sealed class TagManager
    {
        public System.Collections.Generic.HashSet<string> Tags = new();
        public bool HasTag(string tag) => Tags.Contains(tag);
        public void AddTags(List<string> tags) => Tags.UnionWith(tags);
        public void RemoveTags(List<string> tags) => Tags.ExceptWith(tags);
    }

    public sealed class ToolTableManager
    {
        public List<string> _ProductionRecordList_k__BackingField = new();
        public List<int> _CraftUnlockedProductionIds_k__BackingField = new();

        public static string ToProductionKey(Config_ProductionList row) => "Production_" + row.Id;

        public bool IsProductionRevealedByRecord(Config_ProductionList row) =>
            _ProductionRecordList_k__BackingField.Contains(ToProductionKey(row));

        public bool HasCraftUnlockRecord(int id) => _CraftUnlockedProductionIds_k__BackingField.Contains(id);

        public void AddProductionCraftUnlocks(List<int> ids) => _CraftUnlockedProductionIds_k__BackingField.AddRange(ids);

        public void AddProductionRecords(List<int> ids)
        {
            foreach (var id in ids)
                if (BaseSingleton<ConfigManager>.Instance.Get_Config_ProductionList(id) is { } row)
                    _ProductionRecordList_k__BackingField.Add(ToProductionKey(row));
        }
    }

    public sealed class DynamicEventManager
    {
        public System.Collections.Generic.HashSet<int> Fired = new();
        public bool HasEventFired(int eventId) => Fired.Contains(eventId);
    }

    public static class TowerRepairMaterial
    {
        /// <summary>The items in the player's storage.</summary>
        public static System.Collections.Generic.Dictionary<int, int> Storage = new();

        public static int CountAvailable(int itemId) => Storage.GetValueOrDefault(itemId);

        /// <summary>The share of a full repair's items that the missing points take, rounded up.</summary>
        public static Dictionary<int, int> BuildCost(int configId, TowerDeviceComponent device, int missing, int max)
        {
            var cost = new Dictionary<int, int>();
            foreach (var (item, full) in BaseSingleton<ConfigManager>.Instance._Config_Furniture_Dict[configId].RepairMaterials)
                cost[item] = (int)Math.Ceiling((double)full * missing / max);
            return cost;
        }
    }

    public static class TowerDefenseTagConstants
    {
        /// <summary>A square is the player's once its ring, or the square itself, is bought.</summary>
        public static bool IsTowerSlotUnlocked(TagManager tags, string slotTag, string ring) =>
            tags.HasTag(ring) || tags.HasTag(slotTag);

        /// <summary>The ring's number, the digits that end its tag.</summary>
        public static int ParseRingFromTag(string tag) =>
            int.Parse(new string(tag.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray()), CultureInfo.InvariantCulture);
    }

    public static class TowerCombatManager
    {
        public const string DodgeRules = "TowerZombieDodgeVsDevice";

        /// <summary>Whether a zombie of this type dodges a device's hit, by the chance the dodge rules give it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RollDodge(int zombieConfigId)
        {
            var rules = BaseSingleton<ConfigManager>.Instance.TryGet_Config_GlobalSetting(DodgeRules)?.Params3 ?? "";
            var chance = rules.Split(';').Select(entry => entry.Trim().Split(':'))
                .Where(fields => fields.Length == 3 && fields[0] == zombieConfigId.ToString(CultureInfo.InvariantCulture))
                .Select(fields => double.Parse(fields[2], CultureInfo.InvariantCulture)).FirstOrDefault();
            return Random.Shared.NextDouble() < chance;
        }
    }
}

namespace GameCore.HotUpdate.Battle.Show
{
    public sealed class HotKeyManager : BaseSingleton<HotKeyManager>
    {
        /// <summary>The game's own keys: each key that went down this frame is acted on.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            foreach (var key in Input.KeysDown.Where(key => key != KeyCode.Mouse0))
                Console.WriteLine($"game: hotkey {key} handled");
        }
    }
}

namespace GameCore.HotUpdate.ReduxUI
{
    /// <summary>
    /// The game's web UI. Scripts run in its page are recorded, one line each, to a file that
    /// stubs/page.html replays in a browser.
    /// </summary>
    public sealed class WebUILayer : BaseSingleton<WebUILayer>
    {
        public bool IsLoaded;
        public string RecordPath;

        /// <summary>Raised with each script run in the page.</summary>
        public event Action<string> Ran;

        /// <summary>Whether the web UI takes this click rather than the world; the game's own page has no control there.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ValidateRaycast() => false;

        /// <summary>The entry for every message the page posts; the game's own are handled here.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnWebMessage(string message) => Console.WriteLine("game: web message " + message);

        public bool RunScript(string script)
        {
            if (!IsLoaded) return false;
            if (RecordPath != null) File.AppendAllText(RecordPath, "__replay(" + System.Text.Json.JsonSerializer.Serialize(script) + ");\n");
            Ran?.Invoke(script);
            return true;
        }
    }
}
