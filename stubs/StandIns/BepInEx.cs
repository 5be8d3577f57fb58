/*
 * Stand-in for BepInEx 6 (IL2CPP): the plugin attributes, the paths, the plugin base class, the
 * config file with its entries and acceptable values, and the log source. Only what the plugin
 * calls. The config file is a plain cfg file: every entry is written back on each bind and each
 * change, and the values found in it are read back at the next start, clamped as BepInEx does.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both constructors ignore their arguments and keep nothing in this stub, whereas BepInEx
        /// stores the dependency's GUID, flags and version on the attribute.
        /// </summary>
        public BepInDependency(string guid, string minimumVersion) { }
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    /// <summary>The folders BepInEx works in; the host points them at its run folder.</summary>
    public static class Paths
    {
        public static string BepInExRootPath { get; set; } = "BepInEx";
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = new ManualLogSource(info.Name);
            Directory.CreateDirectory(Paths.ConfigPath);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        public ManualLogSource Log { get; }

        public abstract void Load();

        /// <summary>Creates the component as Il2CppInterop does, through its pointer constructor.</summary>
        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour =>
            (T)Activator.CreateInstance(typeof(T), IntPtr.Zero)!;
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints every line as the BepInEx console does.</summary>
    public sealed class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
        public override string ToDescriptionString() => $"# Acceptable value range: From {minValue} to {maxValue}";
    }

    /// <summary>A value outside the list is read as the first value of the list.</summary>
    public sealed class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase where T : IEquatable<T>
    {
        public override object Clamp(object value) => acceptableValues.Contains((T)value) ? value : acceptableValues[0];
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", acceptableValues);
    }

    public sealed class ConfigDescription
    {
        /// <summary>The tags are for config manager mods; nothing here reads them.</summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file; Section = section; Key = key; DefaultValue = defaultValue; Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        /// <summary>Raised after the value changed to a different one.</summary>
        public event EventHandler SettingChanged;

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);

        internal string Text => BoxedValue switch
        {
            IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
            var other => other.ToString(),
        };

        internal void SetText(string text)
        {
            var type = DefaultValue.GetType();
            try
            {
                BoxedValue = type.IsEnum ? Enum.Parse(type, text, true)
                    : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception) { /* an unreadable value keeps the default, as BepInEx does */ }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, defaultValue, description) => _value = defaultValue;

        public T Value
        {
            get => _value;
            set
            {
                var clamped = Description.AcceptableValues is { } acceptable ? (T)acceptable.Clamp(value) : value;
                if (Equals(_value, clamped)) return;
                _value = clamped;
                ConfigFile.Save();
                OnSettingChanged();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>The plugin's cfg file: read once when made, written whole on every bind and change.</summary>
    public sealed class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new();
        private readonly Dictionary<(string, string), string> _stored = new();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var at)
                    _stored[(section, line[..at].Trim())] = line[(at + 1)..].Trim();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding a section and key already bound makes a second entry in this stub, and both
            // are written to the file. BepInEx instead returns the entry already bound.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            _entries.Add(entry);
            if (_stored.TryGetValue((section, key), out var text)) entry.SetText(text);
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written in this stub, so a key in the file that no Bind asks for
        /// is lost at the first save. BepInEx keeps such orphaned entries and writes them back.
        /// </summary>
        public void Save()
        {
            var file = new StringBuilder();
            foreach (var section in _entries.GroupBy(entry => entry.Section))
            {
                file.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var entry in section)
                {
                    foreach (var line in entry.Description.Description.Split('\n')) file.Append("## ").Append(line).Append('\n');
                    file.Append("# Setting type: ").Append(entry.DefaultValue.GetType().Name).Append('\n');
                    file.Append("# Default value: ").Append(Convert.ToString(entry.DefaultValue, CultureInfo.InvariantCulture)).Append('\n');
                    if (entry.Description.AcceptableValues is { } acceptable) file.Append(acceptable.ToDescriptionString()).Append('\n');
                    file.Append(entry.Key).Append(" = ").Append(entry.Text).Append("\n\n");
                }
            }
            File.WriteAllText(ConfigFilePath, file.ToString());
        }
    }
}
