/*
 * Reads and switches powered defenses, lists live zombie positions, and gives null-returning
 * access to the game's singletons. GamePower gets the loaded battle through GameDefenses and
 * builds a PowerScene from the defense-slot furniture whose config row is electrical. It also
 * keeps the agent and wave managers of the most recent read, so the zombie readers handed out with
 * that scene query them later. GameSingleton, used throughout, returns null for a singleton that has
 * not been created instead of touching it. Failures are logged once per kind of operation and turn
 * into null results.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DefenseManager.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using UnityEngine;

namespace DefenseManager.Adapters
{
    internal static class GameLanguage
    {
        /// <summary>
        /// Falls back to false when the settings singleton is absent or throws, so callers always
        /// get a plain answer.
        /// </summary>
        public static bool IsChinese()
        {
            try { return GameSingleton.Existing<SettingManager>()?.IsChinese() ?? false; }
            catch (Exception) { return false; }
        }
    }

    internal sealed class GamePower : IPowerGame
    {
        private readonly Action<string> _log;
        private readonly Func<IReadOnlyList<Spot>> _readZombies;
        private readonly Func<bool> _hasZombies;
        private AgentManager _agents;
        private TowerWaveManager _waves;
        private readonly HashSet<string> _reportedFailures = new HashSet<string>();
        private readonly RowCache<TableKey, string> _names = new RowCache<TableKey, string>();

        /// <summary>
        /// The two zombie readers are bound to delegates once here, so every PowerScene shares the
        /// same instances instead of allocating new ones on each read.
        /// </summary>
        public GamePower(Action<string> log) { _log = log; _readZombies = ReadZombies; _hasZombies = HasZombies; }

        public PowerScene ReadPower()
        {
            try { return ReadScene(); }
            catch (Exception ex) { ReportOnce("power read", ex); return null; }
        }

        /// <summary>
        /// Returns the state read back after the switch, so the caller sees whether the change
        /// held; null means no battle world or a failure.
        /// </summary>
        public bool? TrySwitch(long defenseId, bool isOn)
        {
            try
            {
                var power = GameSingleton.Existing<BattleLogicWorld>()?._PowerManager;
                if (power == null) return null;
                power.SetConsumerSwitch(defenseId, isOn);
                return power.IsConsumerOn(defenseId);
            }
            catch (Exception ex) { ReportOnce("power switch", ex); return null; }
        }

        /// <summary>
        /// Null while no game is loaded or the power or time manager is missing. Storing the agent
        /// and wave managers is what the zombie delegates later read, so they return nothing until
        /// a scene has been read once.
        /// </summary>
        private PowerScene ReadScene()
        {
            var loaded = GameDefenses.LoadedGame();
            if (loaded == null) return null;
            var (world, config, agents, leader) = loaded.Value;
            var power = world._PowerManager;
            var time = world._GameTimeManager;
            var waves = world._TowerWaveManager;
            if (power == null || time == null) return null;

            _agents = agents;
            _waves = waves;
            // The zombie list is given its reader rather than the positions, so the scene carries
            // no zombie data until the list asks for it.
            return new PowerScene(ReadUnits(agents, config, power), waves?.IsWaveActive() ?? false,
                                  new LazyList<Spot>(_readZombies), time.GetTotalSeconds(), power.IsLocked,
                                  ReadLoad(world)) { HasZombies = _hasZombies };
        }

        /// <summary>
        /// A load is identified by the native addresses of the world and the save, with 0 for a
        /// missing save; GameYard compares these values to notice a new load.
        /// </summary>
        internal static GameLoad ReadLoad(BattleLogicWorld world)
        {
            var save = GameSingleton.Existing<GameSaveManager>()?.gameSave;
            return new GameLoad(world.Pointer.ToInt64(), save != null ? save.Pointer.ToInt64() : 0);
        }

        private List<PowerUnit> ReadUnits(AgentManager agents, ConfigManager config, PowerManager power)
        {
            var furniture = agents.GetHomeFurnituresBySlotType(GameDefenses.DefenseSlot);
            var result = new List<PowerUnit>();
            // Ties the name cache to the current config object and language, so names are cached
            // per config and language.
            _names.Follow(new TableKey(config.Pointer.ToInt64(), GameLanguage.IsChinese(), IconIndex.Empty));
            for (int i = 0; furniture != null && i < furniture.Count; i++)
            {
                var f = furniture[i];
                // Dead or null furniture is skipped. One defense that throws is logged and dropped
                // without ending the loop.
                if (f == null || f._IsDead_k__BackingField) continue;
                try { var unit = ReadUnit(f, config, power); if (unit != null) result.Add(unit); }
                catch (Exception ex) { ReportOnce("power defense read", ex); }
            }
            return result;
        }

        private PowerUnit ReadUnit(Furniture furniture, ConfigManager config, PowerManager power)
        {
            var configId = furniture._AgentConfigId_k__BackingField;
            var name = NameOfSwitched(config, configId);
            if (name == null) return null;
            var defenseId = furniture._InstanceId_k__BackingField;
            var durable = AgentTools.GetAgentComponent<FurnitureDurabilityComponent>(furniture);
            var device = AgentTools.GetAgentComponent<TowerDeviceComponent>(furniture);
            // A defense with no durability component counts as broken, and one with no device
            // component as not operational.
            var broken = durable == null || durable.IsBrokenTowerDevice();
            var operational = device != null && device.IsOperational();
            return new PowerUnit(defenseId, configId, name, GameDefenses.PositionOf(furniture),
                                 true, broken, operational, power.IsConsumerOn(defenseId));
        }

        /// <summary>
        /// Checks the cache first. Otherwise only an electrical row of the defense slot gets a name,
        /// and the answer is passed through the cache's Add, including null for defenses that are
        /// not switched, and returned.
        /// </summary>
        private string NameOfSwitched(ConfigManager config, int configId)
        {
            if (_names.TryGet(configId, out var name)) return name;
            var row = GameDefenses.FurnitureRow(config, configId);
            var switched = row != null && row.SlotType == GameDefenses.DefenseSlot && row.IsElectrical;
            return _names.Add(configId, switched ? GameDefenses.NameOf(config, row, configId) : null);
        }

        private IReadOnlyList<Spot> ReadZombies()
        {
            try
            {
                // Uses the managers stored by the latest ReadScene; before any read, both are null
                // and the result is empty.
                var ids = _waves?.aliveZombieIds;
                var result = new List<Spot>();
                for (int i = 0; _agents != null && ids != null && i < ids.Count; i++)
                {
                    var zombie = _agents.GetAgent(ids[i]);
                    if (zombie == null || zombie._IsDead_k__BackingField) continue;
                    var transform = AgentTools.GetAgentComponent<TransformComponent>(zombie);
                    if (transform != null) { var p = transform.Position; result.Add(new Spot(p.x, p.y, p.z)); }
                }
                return result;
            }
            catch (Exception ex) { ReportOnce("zombie read", ex); throw; }
        }

        /// <summary>
        /// Applies the same filter as ReadZombies: alive, and with a transform. It returns on the
        /// first match without building a list.
        /// </summary>
        private bool HasZombies()
        {
            try
            {
                var ids = _waves?.aliveZombieIds;
                for (int i = 0; _agents != null && ids != null && i < ids.Count; i++)
                {
                    var zombie = _agents.GetAgent(ids[i]);
                    if (zombie != null && !zombie._IsDead_k__BackingField && AgentTools.GetAgentComponent<TransformComponent>(zombie) != null) return true;
                }
                return false;
            }
            catch (Exception ex) { ReportOnce("zombie read", ex); throw; }
        }

        private void ReportOnce(string operation, Exception ex)
        {
            // The operation string is the key, so the first failure of each kind is logged with
            // its exception and later ones are silent.
            if (_reportedFailures.Add(operation)) _log($"{operation} failed (each kind reported once): {ex}");
        }
    }

    // Singleton access that returns null instead of touching a singleton that has not been created yet.
    internal static partial class GameSingleton
    {
        /// <summary>
        /// Resolves the native static "_Instance" field once per singleton type; any lookup failure
        /// leaves IntPtr.Zero.
        /// </summary>
        private static class InstanceField<T> where T : BaseSingleton<T>, new()
        {
            public static readonly IntPtr Field;
            static InstanceField()
            {
                try { Field = Il2CppInterop.Runtime.IL2CPP.GetIl2CppField(Il2CppInterop.Runtime.Il2CppClassPointerStore<BaseSingleton<T>>.NativeClassPtr, "_Instance"); }
                catch (Exception) { Field = IntPtr.Zero; }
            }
        }

        public static T Existing<T>() where T : BaseSingleton<T>, new() => IsCreated<T>() ? BaseSingleton<T>.Instance : null;
        /// <summary>
        /// Reads the native static field directly, so no managed wrapper is made. If the field was
        /// not found, it falls back to the managed creation check and returns IntPtr.Zero when
        /// there is no instance.
        /// </summary>
        public static unsafe IntPtr Pointer<T>() where T : BaseSingleton<T>, new()
        {
            var field = InstanceField<T>.Field;
            if (field == IntPtr.Zero) return BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance.Pointer : IntPtr.Zero;
            IntPtr value;
            Il2CppInterop.Runtime.IL2CPP.il2cpp_field_static_get_value(field, &value);
            return value;
        }
    }
}
