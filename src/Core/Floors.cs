using System;

namespace FarmHub.Core;

/// <summary>
/// The game's two kinds of floor address, and the conversions between them.
///
/// The game's map ids name the floors: 1 is the ground floor, 101 the basement and
/// 102 the floor upstairs.
///
/// A level is the floor as people say it: 1 the ground floor, -1 the basement, 2 the
/// floor upstairs. There is no level 0.
/// </summary>
public static class Floors
{
    /// <summary>
    /// Any map id other than these three passes through Level and MapId unchanged.
    /// </summary>
    public const int GroundMap = 1;
    public const int BasementMap = 101;
    public const int UpstairsMap = 102;

    /// <summary>The floor as the level people say: 1 ground, negative below, higher above, no 0.</summary>
    public static int Level(int mapId) => mapId switch
    {
        BasementMap => -1,
        GroundMap => 1,
        UpstairsMap => 2,
        _ => mapId,
    };

    /// <summary>The map id a level lives at.</summary>
    public static int MapId(int level) => level switch
    {
        -1 => BasementMap,
        1 => GroundMap,
        2 => UpstairsMap,
        _ => level,
    };

    // Levels skip zero, so a step from one floor to another is the distance between
    // them, less one when the trip crosses the absent zero: the trip from the upstairs
    // (level 2) to the basement (-1) is two steps, down to the ground and down again.
    public static int Steps(int fromLevel, int toLevel)
    {
        var distance = Math.Abs(toLevel - fromLevel);
        // This reads as (fromLevel < 0) == (toLevel < 0). From the basement (-1) to the ground (1)
        // is 2 - 1 = 1 step; from 1 to 2, on the same side, it is just 1.
        return fromLevel < 0 == toLevel < 0 ? distance : distance - 1;
    }
}
