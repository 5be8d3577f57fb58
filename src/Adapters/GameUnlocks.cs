/*
 * Checks and grants story unlocks, and builds the base's build grid with its prices. GameUnlocks
 * exists only for an eligible adventure run, which StoryRun verifies. It then reads and changes
 * tags, production records and craft unlocks through the game's managers. GameYard reads the grid
 * squares from config once and keeps which squares the current load has earned. It rebuilds its
 * Yard only when a square newly becomes earned. UnlockSession holds the settings and timing for
 * unlock checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DefenseManager.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;

namespace DefenseManager.Adapters
{
    internal sealed class UnlockSession
    {
        private const float CheckSeconds = 5f;
        private readonly Action<string> _log;
        private float _nextCheckAt;
        private IntPtr _world;
        private readonly HashSet<string> _logged = new HashSet<string>();
        private UnlockSettings _settings = UnlockSettings.None;

        public UnlockSession(Action<string> log) => _log = log;

        /// <summary>
        /// Replacing the settings also zeroes _nextCheckAt, the earliest time for the next check.
        /// </summary>
        public void Use(UnlockSettings settings) { _settings = settings; _nextCheckAt = 0; }

        /// <summary>
        /// Every CheckSeconds on the manager's clock, matches the unlocks of an eligible story run to
        /// the settings. Each line is logged once per run of the game, and a new world is a new run.
        /// </summary>
        public void Update()
        {
            var now = Clock.Now();
            if (now < _nextCheckAt) return;
            _nextCheckAt = now + CheckSeconds;
            var game = GameUnlocks.StoryRun();
            if (game == null) return;
            if (game.World != _world) { _world = game.World; _logged.Clear(); }
            foreach (var line in DayOneUnlocks.Run(game, _settings))
                if (_logged.Add(line)) _log("unlocks: " + line);
        }
    }

    internal sealed class GameUnlocks : IUnlockGame
    {
        private readonly TagManager _tags;
        private readonly ToolTableManager _table;
        private readonly DynamicEventManager _events;
        private readonly ConfigManager _config;
        private GameUnlocks(IntPtr world, TagManager tags, ToolTableManager table, DynamicEventManager events,
                            ConfigManager config)
        { World = world; _tags = tags; _table = table; _events = events; _config = config; }

        /// <summary>
        /// The native address of the battle world this instance was built from, used to identify
        /// the run.
        /// </summary>
        public IntPtr World { get; }

        /// <summary>
        /// Returns null unless every condition holds: loading has finished, the game is not over,
        /// and the world is updating. The mode must be adventure with neither an endless run nor a
        /// challenge target active, and the time state must not be the editor. The tag and
        /// tool-table managers must also exist. The dynamic event manager may be null.
        /// </summary>
        public static GameUnlocks StoryRun()
        {
            var main = GameSingleton.Existing<BattleMain>();
            var world = GameSingleton.Existing<BattleLogicWorld>();
            var save = GameSingleton.Existing<GameSaveManager>()?.gameSave;
            var config = GameSingleton.Existing<ConfigManager>();
            if (main == null || !main._IsLoadingFinished || main.IsGameOver) return null;
            if (world == null || !world.IsUpdate || save == null || config == null) return null;
            if (world.GameModeKey != GameMode.Adventure || save.EndlessActive || save.ChallengeTargetId > 0) return null;
            var time = world._GameTimeManager;
            if (time == null || time.WorldStateType == WorldStateType.Editor) return null;
            var tags = world._TagManager;
            var table = world._ToolTableManager;
            if (tags == null || table == null) return null;
            return new GameUnlocks(world.Pointer, tags, table, world._DynamicEventManager, config);
        }

        public bool Has(Grant grant)
        {
            switch (grant)
            {
                case Grant.Tag tag: return _tags.HasTag(tag.Name);
                case Grant.Recipe recipe:
                    // A recipe counts as held only when its production config row exists and the
                    // tool table reports it revealed by record; a missing row gives false.
                    var row = _config.Get_Config_ProductionList(recipe.Id);
                    return row != null && _table.IsProductionRevealedByRecord(row);
                case Grant.CraftUnlock craft: return _table.HasCraftUnlockRecord(craft.Id);
                default: return false;
            }
        }

        /// <summary>
        /// Sorts the grants into three native lists and sends each kind in one call, crafts first,
        /// then records, then tags. Grants of any other kind are ignored, and empty lists make no
        /// call.
        /// </summary>
        public void Give(IReadOnlyList<Grant> grants)
        {
            var tags = new Il2CppSystem.Collections.Generic.List<string>();
            var records = new Il2CppSystem.Collections.Generic.List<int>();
            var crafts = new Il2CppSystem.Collections.Generic.List<int>();
            foreach (var grant in grants)
            {
                switch (grant)
                {
                    case Grant.Tag tag: tags.Add(tag.Name); break;
                    case Grant.Recipe recipe: records.Add(recipe.Id); break;
                    case Grant.CraftUnlock craft: crafts.Add(craft.Id); break;
                }
            }
            if (crafts.Count > 0) _table.AddProductionCraftUnlocks(crafts);
            if (records.Count > 0) _table.AddProductionRecords(records);
            if (tags.Count > 0) _tags.AddTags(tags);
        }

        public void Take(Grant grant)
        {
            switch (grant)
            {
                case Grant.Tag tag:
                    var tags = new Il2CppSystem.Collections.Generic.List<string>(); tags.Add(tag.Name);
                    _tags.RemoveTags(tags);
                    break;
                case Grant.Recipe recipe:
                    var row = _config.Get_Config_ProductionList(recipe.Id);
                    // A recipe with no config row yields no key, so nothing is removed.
                    var key = row == null ? null : ToolTableManager.ToProductionKey(row);
                    var records = _table._ProductionRecordList_k__BackingField;
                    // Remove is repeated until it fails, so every duplicate entry of the key goes,
                    // not just the first.
                    while (key != null && records != null && records.Remove(key)) { }
                    break;
                case Grant.CraftUnlock craft:
                    var crafted = _table._CraftUnlockedProductionIds_k__BackingField;
                    while (crafted != null && crafted.Remove(craft.Id)) { }
                    break;
            }
        }

        /// <summary>
        /// False when the run has no dynamic event manager.
        /// </summary>
        public bool HasEventFired(int eventId) => _events != null && _events.HasEventFired(eventId);
    }

    // Every square in the base is a map slot whose node-map entry holds its position and whose
    // UnlockTag names its ring.
    internal sealed class GameYard
    {
        /// <summary>
        /// A slot becomes a grid square only when its type is SquareType, its name starts with this
        /// prefix and the node map has a position for that name.
        /// </summary>
        private const string SquarePrefix = "HomeBuildingTowerPos";
        private const int SquareType = 10;
        private const string DoorSlot = "HomeBuildingPos07";
        private const string WindowSlot = "HomeBuildingPos08";
        private readonly Action<string> _log;
        private List<(string Tag, int Row, double X, double Z, string Ring, int Cost)> _squares;
        private bool _reportedFailure;
        private GameLoad? _ownedLoad;
        private Yard _yard;
        private List<WallFeature> _wall = new List<WallFeature>();
        // Earned ground stays earned.
        private bool[] _owned = Array.Empty<bool>();

        public GameYard(Action<string> log) => _log = log;

        /// <summary>
        /// The square list is read from config once and reused; an empty or failed read clears it,
        /// so the next call tries again. A load counts as new when it differs from the last one or
        /// the square count changed. For example, with three squares and one of them having no
        /// ring, the first read owns that one, sets earned and builds a Yard; later reads that earn
        /// nothing return that same Yard.
        /// </summary>
        public Yard Read(BattleLogicWorld world, ConfigManager config, GameLoad load)
        {
            try
            {
                var squares = _squares ?? (_squares = ReadSquares(config));
                if (squares == null || squares.Count == 0) { _squares = null; _owned = Array.Empty<bool>(); return null; }
                // A new load resets ownership.
                if (_ownedLoad != load || _owned.Length != squares.Count)
                {
                    _owned = new bool[squares.Count]; _ownedLoad = load; _yard = null;
                }
                var tags = world._TagManager;
                var earned = false;
                for (int i = 0; i < squares.Count; i++)
                    if (!_owned[i])
                    {
                        var s = squares[i];
                        // A square with no ring is owned at once. Others need the tag manager to
                        // report their slot tag and ring unlocked.
                        if (s.Ring.Length == 0 || (tags != null && TowerDefenseTagConstants.IsTowerSlotUnlocked(tags, s.Tag, s.Ring)))
                        { _owned[i] = true; earned = true; }
                    }
                if (_yard != null && !earned) return _yard;
                var copies = new YardSquare[squares.Count];
                for (int i = 0; i < squares.Count; i++)
                    copies[i] = new YardSquare(squares[i].Tag, squares[i].Row, squares[i].X, squares[i].Z, _owned[i], squares[i].Cost);
                return _yard = new Yard(copies, _wall);
            }
            catch (Exception ex)
            {
                // Only the first failure is logged; every failure returns null.
                if (!_reportedFailure) _log($"reading the yard grid failed (reported once): " + ex);
                _reportedFailure = true;
                return null;
            }
        }

        private List<(string Tag, int Row, double X, double Z, string Ring, int Cost)> ReadSquares(ConfigManager config)
        {
            var nodes = config.customCache?.MapConfig?.BuildingNodeMap;
            var slots = config._Config_MapSlot_Dict;
            if (nodes == null || slots == null) return null;
            var squares = new List<(string Tag, int Row, double X, double Z, string Ring, int Cost)>();
            foreach (var slot in slots.Values)
            {
                if (slot == null || slot.Type != SquareType || slot.Name == null) continue;
                if (!slot.Name.StartsWith(SquarePrefix, StringComparison.Ordinal) || !nodes.TryGetValue(slot.Name, out var position)) continue;
                // A square with no unlock tag has cost 0 and is always owned in Read.
                var ring = slot.UnlockTag ?? "";
                squares.Add((slot.Name, slot.TowerRow, position.x, position.z, ring, ring.Length == 0 ? 0 : Price(config, ring)));
            }
            if (squares.Count == 0) return null;
            // The door and window on the wall come from the same node map.
            var opening = new List<WallFeature>();
            if (nodes.TryGetValue(DoorSlot, out var door)) opening.Add(new WallFeature(WallFeatureKind.Door, door.x));
            if (nodes.TryGetValue(WindowSlot, out var window)) opening.Add(new WallFeature(WallFeatureKind.Window, window.x));
            // The wall list is replaced only when squares were found, and holds just the door and
            // window whose slots are in the node map.
            _wall = opening;
            _log($"yard grid: {squares.Count} squares in {squares.Select(square => square.Row).Distinct().Count()} rows");
            return squares;
        }

        private static int Price(ConfigManager config, string tag)
        {
            var ring = TowerDefenseTagConstants.ParseRingFromTag(tag);
            // Builds the global-setting key from "TowerRingCost" and the ring parsed from the tag,
            // and uses its Params1, or 0 when that setting is missing.
            return config.TryGet_Config_GlobalSetting("TowerRingCost" + ring)?.Params1 ?? 0;
        }
    }
}
