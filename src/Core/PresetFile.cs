namespace FarmHub.Core;

/// <summary>Where the presets file lives.</summary>
public interface IPresetFile
{
    /// <summary>The file's text, or null when there is no file.</summary>
    string? Read();

    /// <summary>Moves an unreadable file out of the way, so the next save starts anew.</summary>
    void SetAside();

    /// <summary>Writes the whole file; false when it could not be written.</summary>
    bool Replace(string text);
}

/// <summary>What became of a change to the presets.</summary>
public enum KeepResult
{
    Saved,
    NotSaved,
    NotRead,
}

/// <summary>What a crop's own fertilizer order does once none of its kinds are left.</summary>
public enum WhenOut
{
    /// <summary>The preset's own order follows.</summary>
    Preset,

    /// <summary>Nothing more is put in.</summary>
    None,
}
