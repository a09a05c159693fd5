// Stand-in for ExiledToolkit (com.dev.lorrinex.exiledtoolkit), the maker's shared mod kit: texts in
// two languages, the mod log, live settings, Harmony patches, sliced jobs, hotkeys, the game's
// singletons, names, keys, language and save slot, and the player notice.
using System.Globalization;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using UnityEngine;

namespace ExiledToolkit
{
    public static class Typing
    {
        /// <summary>True while any page holds the keyboard for a text box.</summary>
        public static bool IsActive => Web.WebKeyboard.Claims > 0;
    }
}

namespace ExiledToolkit.Kit
{
    /// <summary>One text in English and in Chinese; {0}, {1} … are filled by Say.</summary>
    public sealed class Phrase(string english, string chinese)
    {
        public string Pick(bool isChinese) => isChinese ? chinese : english;

        public string Say(bool isChinese, params object?[] args) =>
            string.Format(CultureInfo.InvariantCulture, Pick(isChinese), args);
    }

    /// <summary>A text with its one-thing and many-things forms.</summary>
    public sealed class Counted(Phrase one, Phrase many)
    {
        public string Say(bool isChinese, int count) => (count == 1 ? one : many).Say(isChinese, count);
    }

    /// <summary>The mod's log: BepInEx's log, and while IsFileOn also a file under the BepInEx folder.</summary>
    public sealed class ModLog(ManualLogSource log, string fileName)
    {
        private readonly object _gate = new();

        public bool IsFileOn { get; set; }

        public void Write(string line)
        {
            log.LogInfo(line);
            if (!IsFileOn) return;
            lock (_gate)
                File.AppendAllText(Path.Combine(Paths.BepInExRootPath, fileName),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ", CultureInfo.InvariantCulture) + line + Environment.NewLine);
        }
    }

    public static class LiveSettings
    {
        /// <summary>Applies the entry's value now and on every change.</summary>
        public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply)
        {
            apply(entry.Value);
            entry.SettingChanged += (_, _) => apply(entry.Value);
        }

        /// <summary>Applies now and whenever any of the entries changes.</summary>
        public static void Watch(Action apply, params ConfigEntryBase[] entries)
        {
            apply();
            foreach (var entry in entries) entry.SettingChanged += (_, _) => apply();
        }
    }

    public static class ModUiSize
    {
        /// <summary>Binds the shared window-size entry for this window name.</summary>
        public static ConfigEntry<float> Bind(ConfigFile config, string name) =>
            config.Bind("UI", name + "Size", 1f, new ConfigDescription("Window size, as a share of the usual size.",
                new AcceptableValueRange<float>(0.5f, 2f)));
    }

    /// <summary>Harmony patches that log what they did; a patch that cannot go in is logged, not thrown.</summary>
    public sealed class PatchKit(Harmony harmony, Action<string> log)
    {
        public bool Patch(Type type, string method, Type hooks, string? prefix = null, string? postfix = null)
        {
            try
            {
                var target = AccessTools.Method(type, method) ?? throw new MissingMethodException(type.FullName, method);
                harmony.Patch(target,
                    prefix: prefix is null ? null : new HarmonyMethod(AccessTools.Method(hooks, prefix)),
                    postfix: postfix is null ? null : new HarmonyMethod(AccessTools.Method(hooks, postfix)));
                return true;
            }
            catch (Exception ex)
            {
                log($"patch of {type.Name}.{method} failed: {ex.Message}");
                return false;
            }
        }
    }

    /// <summary>
    /// A long job cut into steps. A step yields true when it did some work and false when it waits
    /// for something; Run stops at a waiting step or once the slice is spent.
    /// </summary>
    public sealed class SlicedJob(IEnumerable<bool> steps)
    {
        private readonly IEnumerator<bool> _steps = steps.GetEnumerator();
        private bool _isDone;

        /// <summary>Runs steps until the job ends (true), waits or the slice is spent (false).</summary>
        public bool Run(Func<bool> isSliceSpent)
        {
            while (!_isDone)
            {
                if (!_steps.MoveNext())
                {
                    _isDone = true;
                    _steps.Dispose();
                    break;
                }
                if (!_steps.Current || isSliceSpent()) return false;
            }
            return true;
        }
    }

    public static class Hotkey
    {
        /// <summary>A bound key pressed while nobody types.</summary>
        public static bool Fires(bool isBound, Func<bool> isDown, Func<bool> isTyping) =>
            isBound && !isTyping() && isDown();
    }
}

namespace ExiledToolkit.Game
{
    public static class GameSingleton
    {
        private static readonly Dictionary<Type, object> Instances = new();

        /// <summary>The game's live singleton of this type, or null while there is none.</summary>
        public static T? Existing<T>() where T : class =>
            Instances.TryGetValue(typeof(T), out var instance) ? (T)instance : null;

        /// <summary>The game registers its singletons as they come up, and drops them with null.</summary>
        public static void Set<T>(T? instance) where T : class
        {
            if (instance is null) Instances.Remove(typeof(T));
            else Instances[typeof(T)] = instance;
        }
    }

    public static class GameLanguage
    {
        public static bool IsChinese() => Existing()?.Language.StartsWith("zh", StringComparison.Ordinal) == true;

        private static ConfigManager? Existing() => GameSingleton.Existing<ConfigManager>();
    }

    public static class SaveSlot
    {
        /// <summary>The loaded save's key; null when the game was never saved.</summary>
        public static string? CurrentKey() => GameSingleton.Existing<BattleLogicWorld>()?._SaveKey;
    }

    /// <summary>The game's names, through its own text table.</summary>
    public static class GameNames
    {
        public static string? NonEmpty(string? text) => string.IsNullOrWhiteSpace(text) ? null : text;

        /// <summary>The text a key stands for in the game's language; null when it has none.</summary>
        public static string? Translate(ConfigManager config, string? key) =>
            key is not null && config._Config_Text_Dict is { } texts && texts.TryGetValue(key, out var row)
                ? NonEmpty(GameLanguage.IsChinese() ? row.Chinese : row.English)
                : null;

        public static string? ItemName(ConfigManager config, Config_Item item) =>
            Translate(config, item.Name) ?? NonEmpty(item.Name_Local);
    }

    /// <summary>The panel key against the game's own shortcuts, and the game's text boxes.</summary>
    public static class GameKeys
    {
        private static KeyCode _panelKey;
        private static bool _isShifted;

        /// <summary>True while the game takes text, as in a name or chat box.</summary>
        public static bool IsGameTyping => GameSingleton.Existing<ShortcutManager>()?.IsTyping == true;

        public static bool IsShiftHeld() => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        public static void UsePanelKey(KeyCode key, bool isShifted) => (_panelKey, _isShifted) = (key, isShifted);

        /// <summary>Keeps a shifted panel key away from the game's shortcut of the same key.</summary>
        public static void Apply(Kit.PatchKit kit) =>
            kit.Patch(typeof(ShortcutManager), nameof(ShortcutManager.OnKeyDown), typeof(GameKeys), prefix: nameof(BeforeShortcut));

        private static bool BeforeShortcut(KeyCode key) =>
            !(_isShifted && key != KeyCode.None && key == _panelKey && IsShiftHeld());
    }

    /// <summary>Which mod windows hold the game's input.</summary>
    public static class InputGate
    {
        public static void Opened(string window) => Console.WriteLine($"game> input held by {window}");

        public static void Closed(string window) => Console.WriteLine($"game> input released by {window}");
    }

    /// <summary>The game's notice line, where a mod tells the player what it did.</summary>
    public static class GameNotice
    {
        public static void Show(string source, string text) => Console.WriteLine($"notice> {source}: {text}");
    }
}
