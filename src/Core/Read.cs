/*
 * Immutable snapshot records for a farm game (robots, pots, owned item counts, area names), plus a
 * closed result type that reports either no game, a game not ready with a reason, or a ready
 * world.
 */
using System.Collections.Generic;

namespace FarmHub.Core;

public sealed record Robot(
    long Id,
    string Name,
    int Floor,
    IReadOnlyList<RobotTier> Tiers,
    float Battery,
    float BatteryMax,
    bool IsOn
);

public sealed record FarmWorld(
    FarmCatalog Catalog,
    IReadOnlyList<Pot> Pots,
    IReadOnlyList<Robot> Robots,
    IReadOnlyDictionary<int, int> Owned,
    IReadOnlyDictionary<int, string> AreaNames,
    int PlayerFloor,
    string SaveKey
) {
    public float? Stamina { get; init; }
    public int ChoreCost { get; init; }

    /// <summary>
    /// Defaults to an empty map, so it is non-null when an initializer omits it.
    /// </summary>
    public IReadOnlyDictionary<long, long> ShowIds { get; init; } =
        new Dictionary<long, long>();

    /// <summary>
    /// Unlisted items count as 0.
    /// </summary>
    public int Own(int itemId) => Owned.TryGetValue(itemId, out var n) ? n : 0;
    public string AreaName(int area) => AreaNames.TryGetValue(area, out var n) ? n : "";
}

public abstract record FarmRead {
    /// <summary>
    /// Private constructor limits subclasses to the three nested records.
    /// </summary>
    private FarmRead() {
    }

    public sealed record NoGame : FarmRead;
    public sealed record NotReady(string Reason) : FarmRead;
    public sealed record Ready(FarmWorld World) : FarmRead;
}
