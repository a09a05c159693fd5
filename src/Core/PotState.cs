namespace FarmHub.Core;

/// <summary>What a pot holds, in this plug-in's own terms.</summary>
public enum PotState
{
    Empty,
    Growing,
    Ripe,
    Withered,
    Poor,
    Unavailable,
}

/// <summary>
/// What is wrong with a pot. The bits are the game's own anomaly bits, so its flags cast
/// straight to this.
/// </summary>
[Flags]
public enum Problems
{
    None = 0,
    Pests = 1,
    Weeds = 2,
    Dry = 4,
    TooDark = 8,
    TooBright = 16,
    TooCold = 32,
    NeedsFeed = 64,
}
