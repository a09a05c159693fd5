using System.Text;
using BepInEx;
using BepInEx.Configuration;
using ExiledToolkit.Game;
using ExiledToolkit.Web;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using UnityEngine;
using Xunit;

namespace FarmHub.Tests.Jobs;

[CollectionDefinition(Name)]
public sealed class HostCollection : ICollectionFixture<Host>
{
    public const string Name = "host";
}

/// <summary>
/// The host's part, once per test run, as the example does it: a save loaded into the game,
/// BepInEx pointed at a folder of its own, the plug-in loaded, frames run. Everything printed
/// (log, web view, notices, the game) is kept to be read back.
/// </summary>
public sealed class Host : IDisposable
{
    private readonly StringWriter _printed = new(new StringBuilder());
    private readonly TextWriter _console = Console.Out;
    private readonly string _save;

    public Host()
    {
        Console.SetOut(TextWriter.Synchronized(_printed));
        Folder = Path.Combine(Path.GetTempPath(), "farm-hub-tests-" + Guid.NewGuid().ToString("N"));
        Paths.BepInExRootPath = Path.Combine(Folder, "BepInEx");
        Directory.CreateDirectory(Paths.ConfigPath);
        // An unreadable presets file, found at the first read.
        File.WriteAllText(PresetFile, "{ not json");
        _save = Path.Combine(AppContext.BaseDirectory, "farm.json");
        GameSave.Load(_save);
        Plugin = new Plugin();
        Plugin.Load();
        Frames(2.5);
        Started = Printed();
    }

    public string Folder { get; }
    public Plugin Plugin { get; }
    public string Started { get; }
    public string PresetFile => Path.Combine(Paths.ConfigPath, "farm-hub.json");
    public static BattleLogicWorld World => GameSingleton.Existing<BattleLogicWorld>()!;
    public static ConfigManager GameConfig => GameSingleton.Existing<ConfigManager>()!;

    public string Printed()
    {
        lock (_printed) return _printed.ToString();
    }

    /// <summary>What was printed while the action ran.</summary>
    public string During(Action action)
    {
        var from = Printed().Length;
        action();
        return Printed()[from..];
    }

    public void Frames(double seconds) => FrameLoop.Run(seconds);

    /// <summary>The save as it was, and a page that has everything sent anew.</summary>
    public void Reload()
    {
        GameSave.Load(_save);
        Post("ready");
        Frames(3);
    }

    public void Post(string message)
    {
        PageInbox.Post("slmod|farmhub|" + message);
        FrameLoop.RunFrame();
    }

    public void Press(KeyCode key, bool withShift = false)
    {
        Input.Press(key, withShift);
        FrameLoop.RunFrame();
    }

    public ConfigEntryBase Entry(string section, string key) => Plugin.Config[section, key];

    /// <summary>The preset used everywhere (p1), with a seed list per pot size.</summary>
    public void UsePreset(string seeds, bool autoReplant = false, string ferts = "[400]") =>
        Post("savepreset|{\"id\":\"p1\",\"name\":\"Everyday\",\"seeds\":" + seeds + ",\"ferts\":" + ferts
            + ",\"perCrop\":[],\"skipUnsuitable\":true,\"fertilize\":true,\"autoReplant\":"
            + (autoReplant ? "true" : "false") + ",\"uses\":[\"all\"]}");

    /// <summary>Wheat in small pots, tomato in lamp pots, pumpkin in large ones.</summary>
    public const string AllSeeds = "{\"2\":[{\"item\":200}],\"4\":[{\"item\":201}],\"8\":[{\"item\":202}]}";

    public void Dispose()
    {
        Console.SetOut(_console);
        try { Directory.Delete(Folder, recursive: true); } catch (IOException) { }
    }
}
