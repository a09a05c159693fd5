/*
 * Entry point of the BepInEx plugin. Load binds the window size and five settings, then builds a
 * log, a Harmony patch kit and a FarmSession over the game adapters and the preset file in the
 * config folder. It gives the session callbacks that write values back into those settings. It
 * applies the key and tend patches and has every setting change pushed into the session. It hands
 * the session and log to FarmTicker before adding that component, and it starts a background
 * warm-up whose failure is only logged.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit;
using ExiledToolkit.Game;
using ExiledToolkit.Kit;
using FarmHub.Adapters;
using FarmHub.Core;
using HarmonyLib;
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

namespace FarmHub;

/// <summary>
/// Fill the game's pots and stock the planter robots, from a window that remembers a
/// preset. Needs ExiledToolkit for the window, the plant screen picker, the toolbar
/// button and the panel-key settings.
/// </summary>
[BepInPlugin(Guid, "Farm Hub", Version)]
[BepInDependency(ToolkitGuid, ToolkitVersion)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// Serves both as the plugin id and as the Harmony instance id, so the patches are grouped
    /// under it.
    /// </summary>
    private const string Guid = "com.dev.lorrinex.farmhub";
    /// <summary>
    /// Appears in the plugin attribute and in the start line of the log.
    /// </summary>
    private const string Version = "0.5.9";

    /// <summary>The plant button sits in ExiledToolkit's tool column.</summary>
    private const string ToolkitGuid = "com.dev.lorrinex.exiledtoolkit";

    /// <summary>
    /// A version range, so any toolkit at or above this one satisfies the dependency.
    /// </summary>
    private const string ToolkitVersion = ">=0.19.0";

    /// <summary>
    /// Under BepInEx\config. The planting presets of every floor, all saved under the
    /// one preset name, kept apart from ExiledToolkit's settings.
    /// </summary>
    private const string PresetFileName = "farm-hub.json";

    /// <summary>Optional plain-text log, under BepInEx\.</summary>
    private const string LogFileName = "farm-hub.log";

    /// <summary>The toolkit's shared window-size name.</summary>
    private const string UiSizeName = "FarmHub";

    /// <summary>
    /// The order matters: settings first, then the log that the file setting controls, then the
    /// session, the patches and the ticker that use them.
    /// </summary>
    public override void Load()
{
    // The window size is bound in this plugin's own config under the shared name.
    ModUiSize.Bind(Config, UiSizeName);

    // default(KeyCode) is KeyCode.None, which leaves the window key unbound until the player sets
    // it.
    ConfigEntry<KeyCode> panelKey = Config.Bind(
        "General",
        "PanelKey",
        default(KeyCode),
        "Key that opens and closes the Farm Hub window, pressed with Shift while PanelKeyShift is true. "
        + "Unbound by default: the plant button in the HUD's tool column opens the window. "
        + "Set a key here to open it from the keyboard too. "
        + "The key does nothing while you type in a text box.\n"
        + "打开和关闭 Farm Hub 窗口的按键，PanelKeyShift 为 true 时需同时按住 Shift。"
        + "默认不绑定：点击 HUD 工具栏中的植物按钮即可打开窗口。在此设置按键后也可以用键盘打开。"
        + "在输入框里打字时该按键不起作用。");

    ConfigEntry<bool> isPanelKeyShifted = Config.Bind(
        "General",
        "PanelKeyShift",
        true,
        "When true, the window opens with Shift and PanelKey, so PanelKey can be G and G alone stays the game's Tend Garden. "
        + "When false, PanelKey alone opens the window.\n"
        + "设为 true 时，按 Shift 加 PanelKey 打开窗口，因此 PanelKey 可以设为 G，单按 G 仍是游戏的「巡园」。"
        + "设为 false 时，单按 PanelKey 即可打开窗口。");

    // BepInEx clamps values outside 1 to 96, so the session and views never receive zero or a
    // negative warning window.
    ConfigEntry<int> rotWarnHours = Config.Bind(
        "General",
        "RotWarnHours",
        12,
        new ConfigDescription(
            "A ripe crop that will rot within this many hours is marked as rotting soon on the HUD button and in the window.\n"
            + "成熟作物在这么多小时内会腐烂时，会在 HUD 按钮和窗口中标记为「快腐烂」。",
            new AcceptableValueRange<int>(1, 96)));

    ConfigEntry<bool> isTendFromPresets = Config.Bind(
        "General",
        "TendFromPresets",
        true,
        "When true, the game's Tend Garden (G, or the plant button in the HUD) replants each harvested pot "
        + "from its planting preset instead of opening the plant screen, then plants the empty pots and "
        + "fertilizes the growing ones from their presets. Replanting needs the game's Replant box on. "
        + "A pot whose preset has no seed left opens the plant screen as usual. "
        + "The \"from presets\" box in the HUD's plant panel sets this too.\n"
        + "设为 true 时，游戏的「巡园」（G 键或 HUD 中的植物按钮）收获后会按种植预设直接补种，"
        + "而不是打开种植界面，然后按预设种植空盆、为生长中的作物追肥。补种需要勾选游戏的「补种」。"
        + "预设中没有可用种子的种植盆照常打开种植界面。HUD 植物面板中的「按预设」也可设置此项。");

    ConfigEntry<bool> isKeepingRobotsStocked = Config.Bind(
        "Robots",
        "RobotKeepStocked",
        false,
        "When true and a seed you picked for a planter robot runs out, Farm Hub switches the robot to the next seed "
        + "in the planting preset for its floor, so it keeps sowing. "
        + "When a pot size has no seed set, the robot always plants the seeds listed for that pot size in the preset, "
        + "whatever this is set to. "
        + "Either way, Farm Hub changes the robot's sow settings in the game.\n"
        + "设为 true 时，你为种植机器人选的种子用完后，会按其所在楼层的种植预设换成下一种种子，让它继续播种。"
        + "没有设置种子的盆大小，无论此项如何设置，都会使用预设中为该盆大小列出的种子。"
        + "这两种情况下 Farm Hub 都会修改机器人在游戏里的播种设置。");

    // The fourth argument passes the "ModManager.Advanced" tag with the setting.
    ConfigEntry<bool> isLogToFile = Config.Bind(
        "Diagnostics",
        "LogToFile",
        false,
        new ConfigDescription(
            "When true, what Farm Hub does is also written to BepInEx\\farm-hub.log, which is kept between game starts. Turn it on when reporting a problem.\n"
            + "设为 true 时，Farm Hub 的操作也会写入 BepInEx\\farm-hub.log，该文件在重启游戏后保留。报告问题时再打开。",
            null,
            "ModManager.Advanced"));

    var log = new ModLog(Log, LogFileName);
    // File logging follows the setting as it changes, not only its value at start.
    LiveSettings.Watch(isLogToFile, isOn => log.IsFileOn = isOn);

    var kit = new PatchKit(new Harmony(Guid), log.Write);
    // The three lambdas let the session write the rot warning, robot-stocking and
    // tend-from-presets choices back into their config entries. These are the same entries the
    // settings watch below lists.
    var session = new FarmSession(
        new GameFarm(log.Write),
        new FarmPage(log.Write),
        new PresetFileOnDisk(Path.Combine(Paths.ConfigPath, PresetFileName), log.Write),
        hours => rotWarnHours.Value = hours,
        isOn => isKeepingRobotsStocked.Value = isOn,
        isOn => isTendFromPresets.Value = isOn,
        log.Write);
    // Marks each game start in the log, which can span several starts when file logging is on.
    log.Write($"===== Farm Hub {Version} started");

    // The hooks are applied only after the session and the patch kit exist.
    GameKeys.Apply(kit);
    TendHooks.Apply(kit);

    // A single callback covers all five entries, so every push carries the full current set of
    // values, not only the one that changed.
    LiveSettings.Watch(() =>
    {
        session.UseSettings(
            panelKey.Value,
            isPanelKeyShifted.Value,
            rotWarnHours.Value,
            isKeepingRobotsStocked.Value,
            isTendFromPresets.Value);
        // Logs a line such as "key Shift+G, rot warning 12 h, robots kept stocked False, tend from
        // presets True".
        log.Write($"key {(isPanelKeyShifted.Value ? "Shift+" : string.Empty)}{panelKey.Value}, rot warning {rotWarnHours.Value} h, robots kept stocked {isKeepingRobotsStocked.Value}, tend from presets {isTendFromPresets.Value}");
    }, panelKey, isPanelKeyShifted, rotWarnHours, isKeepingRobotsStocked, isTendFromPresets);

    // Both static fields are set before AddComponent, so they are already in place when the
    // component is added.
    FarmTicker.Session = session;
    FarmTicker.Log = log.Write;
    AddComponent<FarmTicker>();

    // The warm-up runs on the thread pool. Its continuation runs only on a fault and logs the
    // innermost exception's message, and a successful run logs nothing.
    Task.Run(() => Warmup.Run())
        .ContinueWith(
            task => log.Write("warm-up failed: " + task.Exception?.GetBaseException().Message),
            TaskContinuationOptions.OnlyOnFaulted);
}
}
