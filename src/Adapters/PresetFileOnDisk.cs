using System;
using System.Globalization;
using System.IO;
using FarmHub.Core;

namespace FarmHub.Adapters;

/// <summary>The presets file, BepInEx/config/farm-hub.json.</summary>
internal sealed class PresetFileOnDisk(string path, Action<string> log) : IPresetFile
{
    public string? Read() => File.Exists(path) ? File.ReadAllText(path) : null;

    /// <summary>Renamed beside itself with the time, so nothing the player wrote is lost.</summary>
    public void SetAside()
    {
        var aside = path + "." + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".bad";
        try
        {
            File.Move(path, aside, overwrite: true);
            log($"{path} could not be read and was set aside as {aside}");
        }
        catch (Exception ex) { log($"{path} could not be read or set aside: {ex.Message}"); }
    }

    /// <summary>Written beside the file first, so a failed write never leaves half a file.</summary>
    public bool Replace(string text)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path + ".tmp", text);
            File.Move(path + ".tmp", path, overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            log($"{path} could not be written: {ex.Message}");
            return false;
        }
    }
}
