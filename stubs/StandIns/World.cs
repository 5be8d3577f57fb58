/*
 * Stand-in for the game loading a save and playing its part of each frame. Load reads a world file
 * (JSON, see stubs/world.json) into the game's singletons, config tables and agents, and starts the
 * devices. The host then drives it: the frame's part (game time, a dodge roll while zombies are
 * near, the game's hotkeys and clicks), waves and zombies, and a description of the game's state.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.Battle.Show;
using GameCore.HotUpdate.ReduxUI;
using UnityEngine;

namespace StandIns
{
    public static class World
    {
        private const int DefenseSlot = 10;
        private const int LeaderId = 1;
        private const int ZombieType = 9109;
        private static long _nextId = 100000;
        private static int _packageSpots;

        /// <summary>Config ids of the packages in Package Bank, one entry per package.</summary>
        public static List<int> Bank { get; } = new();

        private static BattleLogicWorld Game => BaseSingleton<BattleLogicWorld>.Instance;
        private static ConfigManager Config => BaseSingleton<ConfigManager>.Instance;

        public static void Load(string worldFile, string recordPath)
        {
            using var json = JsonDocument.Parse(File.ReadAllText(worldFile));
            var w = json.RootElement;
            BaseSingleton<SettingManager>.Use(new SettingManager { Language = Str(w, "language") ?? "en" });
            BaseSingleton<GameSaveManager>.Use(new GameSaveManager
            {
                gameSave = new GameSave { SaveName = Str(w, "save"), EndlessActive = Bool(w, "endless"), ChallengeTargetId = Int(w, "challenge") },
            });
            BaseSingleton<BattleMain>.Use(new BattleMain { _IsLoadingFinished = true });
            var web = new WebUILayer { IsLoaded = true, RecordPath = recordPath };
            BaseSingleton<WebUILayer>.Use(web);
            BaseSingleton<ConfigManager>.Use(ReadConfig(w));
            var game = new BattleLogicWorld { GameModeKey = Enum.Parse<GameMode>(Str(w, "mode") ?? "Adventure") };
            BaseSingleton<BattleLogicWorld>.Use(game);
            game._GameTimeManager.WorldStateType = Bool(w, "afterDisaster", true) ? WorldStateType.MOON_COLLAPSE : WorldStateType.Normal;
            game._PowerManager.IsLocked = Bool(w, "powerLocked");
            game._InstallPlanManager.IsPlanning = Bool(w, "layout");
            game._TowerWaveManager.WaveActive = Bool(w, "wave");
            game._TagManager.Tags.UnionWith(Items(w, "tags").Select(tag => tag.GetString()));
            game._DynamicEventManager.Fired.UnionWith(Items(w, "fired").Select(id => id.GetInt32()));
            ExploreSearchStateManager.CurrentMapId = Bool(w, "home", true) ? AgentManager.HomeMapId : AgentManager.HomeMapId + 1;
            TowerRepairMaterial.Storage = Items(w, "materials").ToDictionary(m => Int(m, "item"), m => Int(m, "count"));

            var leader = new LeadingRole { _InstanceId_k__BackingField = LeaderId, AppendsActionCache = Bool(w, "appendQueue") };
            leader.Components.Add(new TransformComponent { Position = Position(w, "character") });
            leader.Components.Add(new BuildComponent());
            leader.Components.Add(new AttributeComponent { Values = { [AttrName.Stamina] = Int(w, "stamina") } });
            game._AgentManager.Leader = leader;
            game._AgentManager.Agents[LeaderId] = leader;
            game._ActionManager.QueueOf(LeaderId).AddRange(Enumerable.Repeat((0, 0L), Int(w, "playerQueue")));

            foreach (var d in Items(w, "defenses")) AddDefense(d);
            _packageSpots = Int(w, "packageSpots");
            foreach (var type in Items(w, "yardPackages")) PlaceBag(type.GetInt32());
            Bank.Clear();
            Bank.AddRange(Items(w, "bank").Select(type => type.GetInt32()));
            foreach (var z in Items(w, "zombies")) ZombieComes(Float(z, "x"), Float(z, "z"));
            // The devices start once the save has loaded.
            foreach (var device in game._AgentManager.Agents.Values.Select(AgentTools.GetAgentComponent<TowerDeviceComponent>))
                device?.OnInit();
        }

        /// <summary>
        /// The game's part of one frame: game time goes on, a device strikes at a zombie while any
        /// are near, and the game's own keys and clicks are handled.
        /// </summary>
        public static void Frame(int gameSeconds)
        {
            Game._GameTimeManager.TotalSeconds += gameSeconds;
            if (Game._TowerWaveManager.aliveZombieIds.Count > 0) TowerCombatManager.RollDodge(ZombieType);
            BaseSingleton<HotKeyManager>.Instance.Update();
            if (Input.GetKeyDown(KeyCode.Mouse0) && !BaseSingleton<WebUILayer>.Instance.ValidateRaycast())
                Console.WriteLine("game: click went to the world");
        }

        public static void Wave(bool isOn) => Game._TowerWaveManager.WaveActive = isOn;

        public static void ZombieComes(float x, float z)
        {
            var zombie = new BaseAgent { _InstanceId_k__BackingField = ++_nextId, _AgentConfigId_k__BackingField = ZombieType };
            zombie.Components.Add(new TransformComponent { Position = new Vector3(x, 0f, z) });
            Game._AgentManager.Agents[zombie.InstanceId] = zombie;
            Game._TowerWaveManager.aliveZombieIds.Add(zombie.InstanceId);
        }

        public static void ZombiesLeave()
        {
            foreach (var id in Game._TowerWaveManager.aliveZombieIds) Game._AgentManager.Agents.Remove(id);
            Game._TowerWaveManager.aliveZombieIds.Clear();
        }

        /// <summary>Lays a package on a free yard package spot; its bag id, or -1 when every spot is taken.</summary>
        public static long PlaceBag(int configId)
        {
            var taken = AgentTools.GetAgentComponent<BuildComponent>(Game._AgentManager.Leader)._PackagePointMap_k__BackingField;
            var spot = Enumerable.Range(1, _packageSpots).Select(n => "HomePackage" + n).FirstOrDefault(name => !taken.ContainsValue(name));
            if (spot == null) return -1;
            var bag = new BagFurniture { _InstanceId_k__BackingField = ++_nextId, _FurnitureConfigId_k__BackingField = configId };
            Game._AgentManager.Agents[bag.InstanceId] = bag;
            taken[bag.InstanceId] = spot;
            return bag.InstanceId;
        }

        /// <summary>What the game holds now, one fact a line.</summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            var agents = Game._AgentManager;
            var queue = Game._ActionManager.QueueOf(LeaderId);
            foreach (var f in agents.GetHomeFurnituresBySlotType(DefenseSlot))
            {
                var health = AgentTools.GetAgentComponent<FurnitureDurabilityComponent>(f);
                var device = AgentTools.GetAgentComponent<TowerDeviceComponent>(f);
                var p = AgentTools.GetAgentComponent<TransformComponent>(f).Position;
                var work = string.Join(",", queue.Where(entry => entry.Target == f.InstanceId).Select(entry => "action " + entry.Action));
                text.Append(CultureInfo.InvariantCulture, $"defense {f.InstanceId} {Config._Config_Furniture_Dict[f.AgentConfigId].Name} at {p.x},{p.z}: health {health.CurrentDurability}/{health.MaxDurability}")
                    .Append(work.Length > 0 ? ", queued " + work : "")
                    .Append(Game._PowerManager.Consumers.TryGetValue(f.InstanceId, out var on) ? (on ? ", power on" : ", power off") : "")
                    .Append(device == null ? "" : FormattableString.Invariant($", intervals {device._AttackIntervalSeconds_k__BackingField:0.###}/{device._CurrentIntervalSeconds_k__BackingField:0.###}/{device._WreckIntervalSeconds_k__BackingField:0.###}"))
                    .Append('\n');
            }
            text.Append($"queue: {queue.Count} actions\n");
            var bags = AgentTools.GetAgentComponent<BuildComponent>(agents.Leader)._PackagePointMap_k__BackingField;
            text.Append("yard packages: ").AppendJoin(", ", bags.Select(b => $"{b.Key} ({((BagFurniture)agents.GetAgent(b.Key))._FurnitureConfigId_k__BackingField}) at {b.Value}")).Append('\n');
            text.Append("installing: ").AppendJoin(", ", Game._InstallPlanManager.PendingInstallTargets.Select(t => $"{t.Key} on {t.Value}")).Append('\n');
            text.Append("bank: ").AppendJoin(", ", Bank).Append('\n');
            text.Append("tags: ").AppendJoin(", ", Game._TagManager.Tags.Order()).Append('\n');
            text.Append("recipes: ").AppendJoin(", ", Game._ToolTableManager._ProductionRecordList_k__BackingField)
                .Append("; crafts: ").AppendJoin(", ", Game._ToolTableManager._CraftUnlockedProductionIds_k__BackingField).Append('\n');
            text.Append("dodge rules: ").Append(Config.TryGet_Config_GlobalSetting(TowerCombatManager.DodgeRules)?.Params3).Append('\n');
            text.Append($"wave {(Game._TowerWaveManager.IsWaveActive() ? "on" : "off")}, work {(Game._TowerWaveManager.IsWaveOperationLocked() ? "locked" : "open")}, ")
                .Append($"{Game._TowerWaveManager.aliveZombieIds.Count} zombies, game time {Game._GameTimeManager.GetTotalSeconds()} s");
            return text.ToString();
        }

        private static void AddDefense(JsonElement d)
        {
            var type = Int(d, "type");
            var row = Config._Config_Furniture_Dict[type];
            var defense = new Furniture { _InstanceId_k__BackingField = Int(d, "id"), _AgentConfigId_k__BackingField = type };
            defense.Components.Add(new TransformComponent { Position = Position(d) });
            defense.Components.Add(new FurnitureDurabilityComponent { CurrentDurability = Int(d, "health"), MaxDurability = Int(d, "max") });
            defense.Components.Add(new TowerDeviceComponent { Row = row, Operational = Bool(d, "operational", true) });
            Game._AgentManager.Agents[defense.InstanceId] = defense;
            if (row.IsElectrical) Game._PowerManager.Consumers[defense.InstanceId] = Bool(d, "on");
        }

        private static ConfigManager ReadConfig(JsonElement w)
        {
            var config = new ConfigManager();
            foreach (var t in Items(w, "texts")) config.Texts[Str(t, "key")] = Str(t, "text");
            foreach (var f in Items(w, "furniture"))
            {
                var row = new Config_Furniture
                {
                    Name = Str(f, "name"), Name_Local = Str(f, "local"), ICON = Str(f, "icon"), SlotType = Int(f, "slot"),
                    IsElectrical = Bool(f, "electrical"), AttackInterval = Float(f, "attack"), WreckInterval = Float(f, "wreck"),
                };
                row.FurnitureFunc.AddRange(Items(f, "funcs").Select(id => id.GetInt32()));
                row.RemoveFunc.AddRange(Items(f, "removeFuncs").Select(id => id.GetInt32()));
                foreach (var cost in Items(f, "repair")) row.RepairMaterials[Int(cost, "item")] = Int(cost, "count");
                config._Config_Furniture_Dict[Int(f, "id")] = row;
            }
            foreach (var f in Items(w, "funcs"))
            {
                var func = new Config_FurnitureFunc { ConditionSetId = Int(f, "conditionSet") };
                func.ActionIds.AddRange(Items(f, "actions").Select(id => id.GetInt32()));
                config._Config_FurnitureFunc_Dict[Int(f, "id")] = func;
            }
            foreach (var s in Items(w, "conditionSets"))
            {
                var set = new Config_ConditionSet { NeedTag = Str(s, "needTag"), Tips = Str(s, "tips") };
                set.AttriKey.AddRange(Items(s, "attributes").Select(id => id.GetInt32()));
                set.Number.AddRange(Items(s, "numbers").Select(n => n.GetInt32()));
                config._Config_ConditionSet_Dict[Int(s, "id")] = set;
            }
            foreach (var i in Items(w, "items"))
                config._Config_Item_Dict[Int(i, "id")] = new Config_Item { ItemName = Str(i, "name"), Icon = Str(i, "icon"), WebIcon = Str(i, "webIcon") };
            var slot = 0;
            foreach (var s in Items(w, "squares"))
            {
                config._Config_MapSlot_Dict[++slot] = new Config_MapSlot { Name = Str(s, "name"), Type = DefenseSlot, TowerRow = Int(s, "row"), UnlockTag = Str(s, "ring") };
                config.customCache.MapConfig.BuildingNodeMap[Str(s, "name")] = Position(s);
            }
            if (w.TryGetProperty("door", out var door)) config.customCache.MapConfig.BuildingNodeMap["HomeBuildingPos07"] = Position(door);
            if (w.TryGetProperty("window", out var window)) config.customCache.MapConfig.BuildingNodeMap["HomeBuildingPos08"] = Position(window);
            foreach (var r in Items(w, "ringCosts")) config.GlobalSettings["TowerRingCost" + Int(r, "ring")] = new Config_GlobalSetting { Params1 = Int(r, "cost") };
            config.GlobalSettings[TowerCombatManager.DodgeRules] = new Config_GlobalSetting { Params3 = Str(w, "dodgeRules") };
            foreach (var id in Items(w, "productions")) config.ProductionLists[id.GetInt32()] = new Config_ProductionList { Id = id.GetInt32() };
            return config;
        }

        private static IEnumerable<JsonElement> Items(JsonElement e, string name) =>
            e.TryGetProperty(name, out var list) ? list.EnumerateArray() : Enumerable.Empty<JsonElement>();

        private static string Str(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        private static int Int(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.GetInt32() : 0;
        private static float Float(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.GetSingle() : 0f;
        private static bool Bool(JsonElement e, string name, bool absent = false) => e.TryGetProperty(name, out var v) ? v.GetBoolean() : absent;
        private static Vector3 Position(JsonElement e, string name) => e.TryGetProperty(name, out var p) ? Position(p) : default;
        private static Vector3 Position(JsonElement e) => new(Float(e, "x"), 0f, Float(e, "z"));
    }
}
