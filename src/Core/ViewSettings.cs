namespace FarmHub.Core;

/// <summary>
/// The panel's working copy of the settings, held between key presses so dragging a
/// slider does not write the file thirty times a second.
/// </summary>
/// <remarks>
/// A record, so deciding whether the panel needs redrawing is one comparison rather than
/// a chain of them to keep in step.
/// </remarks>
public sealed record ViewSettings(string Key, int RotWarnHours, bool IsKeepingRobotsStocked);
