// Stand-in for BepInEx 6 (IL2CPP), the host that loads the plug-in: its attributes, paths,
// config file and log. Config entries live in memory; the host sets them by section and key.
using System.Globalization;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string guid, string versionRange) : Attribute
    {
        public string DependencyGUID { get; } = guid;
        public string VersionRange { get; } = versionRange;
    }

    public static class Paths
    {
        /// <summary>The BepInEx folder; the host points it at a folder of its own.</summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx");

        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        private static long _nextPointer = 1;

        public ConfigFile Config { get; } = new();
        public ManualLogSource Log { get; }

        protected BasePlugin() =>
            Log = new ManualLogSource(GetType().GetCustomAttributes(typeof(BepInPlugin), false)
                .OfType<BepInPlugin>().FirstOrDefault()?.Name ?? GetType().Name);

        public abstract void Load();

        /// <summary>Creates the component and hands it to Unity's frame loop.</summary>
        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour
        {
            // Unlike BepInEx, which registers the type with IL2CPP and puts the component on a
            // game object, this stub builds it directly with a made-up pointer.
            var component = (T)Activator.CreateInstance(typeof(T), (nint)Interlocked.Increment(ref _nextPointer))!;
            UnityEngine.FrameLoop.Add(component);
            return component;
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        /// <summary>Every line written, for whoever hosts the log.</summary>
        public event Action<string>? Logged;

        public void LogInfo(object data)
        {
            var line = $"[Info   :{SourceName}] {data}";
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Entries live only in memory here; BepInEx's ConfigFile reads and writes a .cfg file on disk,
    /// saving when a value is set.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();

        /// <summary>The entry bound under this section and key.</summary>
        public ConfigEntryBase this[string section, string key] => _entries[(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            if (_entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            _entries[(section, key)] = entry;
            return entry;
        }
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object?[] tags)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
        public object?[] Tags { get; } = tags;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>
    /// This stub never checks the bounds; BepInEx throws ArgumentException when the minimum is not
    /// below the maximum.
    /// </summary>
    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }

    public abstract class ConfigEntryBase(string section, string key, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public ConfigDescription Description { get; } = description;

        public event EventHandler? SettingChanged;

        public abstract object BoxedValue { get; set; }

        /// <summary>Sets the value from the text a player writes in the config file.</summary>
        public void SetSerializedValue(string text)
        {
            // A text that fails to parse throws here, while BepInEx catches the error, logs a
            // warning and keeps the old value.
            var type = BoxedValue.GetType();
            BoxedValue = type.IsEnum
                ? Enum.Parse(type, text, ignoreCase: true)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description) => _value = Clamped(defaultValue);

        public T Value
        {
            get => _value;
            set
            {
                value = Clamped(value);
                if (EqualityComparer<T>.Default.Equals(value, _value)) return;
                _value = value;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => _value!;
            set => Value = (T)value;
        }

        private T Clamped(T value) =>
            Description.AcceptableValues is { } range ? (T)range.Clamp(value!) : value;
    }
}
