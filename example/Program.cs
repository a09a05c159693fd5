// The start: does the host's part, and no more. It loads a save into the game stand-in, points
// BepInEx at a folder of its own, loads the plug-in as BepInEx would, then reads host actions
// from standard input, one a line:
//   run 3                          run frames for 3 seconds
//   key G / key Shift+F7           press a key for one frame
//   slmod|farmhub|plantall         a message the page logs
//   set General.PanelKey F7        change a config entry, as a player editing the config would
// Lines starting with # are skipped. It prints the log, what the web view receives, the notices
// and what the game shows.
using BepInEx;
using ExiledToolkit.Web;
using FarmHub;
using GameCore.HotUpdate;
using UnityEngine;

var save = args.Length > 0 ? args[0] : "example/farm.json";
Paths.BepInExRootPath = Path.Combine(Path.GetTempPath(), "farm-hub-example", "BepInEx");
Directory.CreateDirectory(Paths.ConfigPath);
Console.WriteLine($"host> BepInEx folder {Paths.BepInExRootPath}");

GameSave.Load(save);
var plugin = new Plugin();
plugin.Load();
FrameLoop.Run(0.5);

for (string? line; (line = Console.ReadLine()) is not null;)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#')) continue;
    Console.WriteLine("host> " + line);
    var (verb, rest) = line.IndexOf(' ') is var space and > 0 ? (line[..space], line[(space + 1)..].Trim()) : (line, "");
    switch (verb)
    {
        case "run":
            FrameLoop.Run(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
            break;
        case "key":
            var isShifted = rest.StartsWith("Shift+", StringComparison.OrdinalIgnoreCase);
            Input.Press(Enum.Parse<KeyCode>(isShifted ? rest[6..] : rest, ignoreCase: true), isShifted);
            FrameLoop.RunFrame();
            break;
        case "set":
            var (entry, value) = rest.IndexOf(' ') is var gap and > 0 ? (rest[..gap], rest[(gap + 1)..]) : (rest, "");
            var dot = entry.IndexOf('.');
            plugin.Config[entry[..dot], entry[(dot + 1)..]].SetSerializedValue(value);
            break;
        default:
            if (line.StartsWith("slmod|", StringComparison.Ordinal)) PageInbox.Post(line);
            else Console.WriteLine("host> unknown action: " + line);
            FrameLoop.RunFrame();
            break;
    }
}
