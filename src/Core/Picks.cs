using System;
using System.Collections.Generic;
using System.Linq;
using ExiledToolkit.Kit;

namespace FarmHub.Core;

// What the preset gives a pot or a robot tier: seed, count and
// fertilizer.
public sealed record PlantChoice(int SeedItemId, int PlantId, int SeedCount, int FertId);

public sealed record TierSwitch(long RobotId, int Tier, int SeedId, int FertId);

public static class Picks
{
    public const int PlayerPicked = -1;

    /// <summary>
    /// Used when RobotSwitches gets no notes. A tier then follows its size only when it is empty or
    /// carries the size's own seed.
    /// </summary>
    private static readonly IReadOnlyDictionary<(long, int), int> NoneFilled =
        new Dictionary<(long, int), int>();

    // What a pot of this size gets, given what is in hand and what is
    // already owed elsewhere: the first seed in the preset's order
    // that fits, suits the pot and leaves its reserve.
    public static PlantChoice? Seed(Pot pot, PotKind kind, FarmPreset preset, FarmWorld world,
                                    IDictionary<int, int> reserved)
    {
        // The reserved map is shared between calls and grows with each pick, so later pots see
        // less free stock.
        foreach (var step in preset.SeedsFor(kind.Capacity))
        {
            var crop = world.Catalog.CropOf(step.ItemId);
            if (crop == null || !Fits(crop, kind.Capacity)) continue;
            if (preset.SkipUnsuitable && pot.Unsuitable.Contains(crop.PlantId)) continue;

            // Whole plants only: capacity 10 and size 3 give 3 seeds. Fits has already ruled out
            // size 0.
            var count = kind.Capacity / crop.Size;
            // The stock left after this pot must not fall below the reserve. With 8 owned, 2
            // reserved and 3 needed, 3 would be left, so a reserve of 4 skips this seed.
            if (Available(world, reserved, step.ItemId) - count < step.KeepAtLeast) continue;

            var fert = Fertilizer(crop.PlantId, kind.Capacity, preset, world, reserved);
            Reserve(reserved, step.ItemId, count);
            return new PlantChoice(step.ItemId, crop.PlantId, count, fert);
        }
        return null;
    }

    // The first fertilizer the farm can still cover for this crop.
    public static int Fertilizer(int plantId, int capacity, FarmPreset preset, FarmWorld world,
                                 IDictionary<int, int> reserved)
    {
        foreach (var fertId in FertilizerOrder(preset, plantId))
        {
            var own = Available(world, reserved, fertId);
            // A kind is taken even if it covers only part of the pot. The reservation below is
            // capped at what is free: capacity 10 with 4 free reserves 4.
            if (own <= 0) continue;

            Reserve(reserved, fertId, Math.Min(capacity, own));
            return fertId;
        }
        // 0 means no fertilizer.
        return 0;
    }

    // Which kinds go in, in the order the farm wants.
    public static IReadOnlyList<int> FertilizerOrder(FarmPreset preset, int plantId)
    {
        // Fertilizing off gives an empty order, so every caller ends up with fertilizer 0.
        if (!preset.Fertilize) return Array.Empty<int>();

        // The crop's own list gets first crack; without one the farm's
        // list stands.
        var own = preset.FertilizerFor(plantId);
        if (own == null) return preset.Fertilizers;
        // With WhenOut.None the crop's list is final, and the farm's kinds are never tried.
        if (own.WhenOut == WhenOut.None) return own.Order;

        // Otherwise the farm's own kinds follow the crop's list,
        // without repeats.
        return own.Order.Concat(preset.Fertilizers.Where(fertId => !own.Order.Contains(fertId)))
                        .ToList();
    }

    // The first seed the preset wants at this capacity that the stock
    // can fill while keeping its reserve.
    public static int PotSizeSeed(FarmWorld world, FarmPreset preset, int capacity) =>
        preset.SeedsFor(capacity)
              .FirstOrDefault(step => CanFill(world, step.ItemId, capacity, step.KeepAtLeast))?.ItemId
        ?? 0;

    // A tier follows its size when it is empty, when it still carries
    // the seed noted for it, or, with nothing noted, when it carries
    // the size's own seed.
    public static bool IsFollowing(Robot robot, int tier, int potSizeSeed,
                                   IReadOnlyDictionary<(long, int), int> filled)
    {
        var seed = robot.Tiers[tier].SeedId;
        if (seed == 0) return true;
        // A noted seed takes precedence, and then the size's current seed is not consulted.
        return filled.TryGetValue((robot.Id, tier), out var noted) ? noted == seed : seed == potSizeSeed;
    }

    // Tiers that follow their size but carry another seed than the
    // size's own: each is switched to that seed, with the first
    // fertilizer in stock.
    public static IReadOnlyList<TierSwitch> RobotFills(FarmWorld world, PresetBook book,
                                                       IReadOnlyDictionary<(long, int), int> filled)
    {
        var switches = new List<TierSwitch>();
        foreach (var robot in world.Robots)
        {
            var preset = book.PresetForFloor(robot.Floor);
            if (preset == null) continue;

            for (var n = 0; n < robot.Tiers.Count; n++)
            {
                var seed = PotSizeSeed(world, preset, robot.Tiers[n].Capacity);
                if (seed == robot.Tiers[n].SeedId || !IsFollowing(robot, n, seed, filled)) continue;

                var crop = world.Catalog.CropOf(seed);
                // Only the raw stock is checked here; nothing is reserved.
                var fert = crop == null ? 0 : FertilizerOrder(preset, crop.PlantId)
                                                     .FirstOrDefault(id => world.Own(id) > 0);
                switches.Add(new TierSwitch(robot.Id, n, seed, fert));
            }
        }
        return switches;
    }

    // Notes every tier not yet noted that carries its size's own seed.
    public static void NoteFollowing(FarmWorld world, PresetBook book,
                                     IDictionary<(long, int), int> filled)
    {
        foreach (var robot in world.Robots)
        {
            var preset = book.PresetForFloor(robot.Floor);
            if (preset == null) continue;

            for (var n = 0; n < robot.Tiers.Count; n++)
            {
                var seed = robot.Tiers[n].SeedId;
                if (seed == 0 || filled.ContainsKey((robot.Id, n))) continue;
                // Notes are only added here, never changed, so a tier keeps its note after the
                // size's own seed changes.
                if (seed == PotSizeSeed(world, preset, robot.Tiers[n].Capacity)) filled[(robot.Id, n)] = seed;
            }
        }
    }

    // Tiers whose carried seed the stock can no longer cover and that
    // do not follow their size: each moves to the next seed the preset
    // wants at that capacity, with the first fertilizer in stock.
    public static IReadOnlyList<TierSwitch> RobotSwitches(FarmWorld world, PresetBook book,
                                                          IReadOnlyDictionary<(long, int), int>? filled = null)
    {
        var switches = new List<TierSwitch>();
        foreach (var robot in world.Robots)
        {
            var preset = book.PresetForFloor(robot.Floor);
            if (preset == null) continue;

            for (var n = 0; n < robot.Tiers.Count; n++)
            {
                var current = robot.Tiers[n];
                if (current.SeedId == 0) continue;
                // The carried seed is kept, with no reserve, as long as the stock can pay for one
                // more fill.
                if (CanFill(world, current.SeedId, current.Capacity, 0)) continue;
                if (IsFollowing(robot, n, PotSizeSeed(world, preset, current.Capacity),
                                filled ?? NoneFilled)) continue;

                // Unlike the carried seed, the replacement must respect its KeepAtLeast.
                var next = preset.SeedsFor(current.Capacity)
                                 .FirstOrDefault(step => step.ItemId != current.SeedId
                                                         && CanFill(world, step.ItemId, current.Capacity,
                                                                    step.KeepAtLeast));
                if (next == null) continue;

                var crop = world.Catalog.CropOf(next.ItemId);
                if (crop == null) continue;
                var fert = FertilizerOrder(preset, crop.PlantId).FirstOrDefault(id => world.Own(id) > 0);
                switches.Add(new TierSwitch(robot.Id, n, next.ItemId, fert));
            }
        }
        return switches;
    }

    public static bool Fits(Crop crop, int capacity) => crop.Size > 0 && crop.Size <= capacity;

    private static bool CanFill(FarmWorld world, int seedId, int capacity, int keep)
    {
        var crop = world.Catalog.CropOf(seedId);
        // With 12 owned, capacity 10 and size 2, 5 are used and 7 are left, so any keep up to 7
        // passes.
        return crop != null && Fits(crop, capacity) && world.Own(seedId) - capacity / crop.Size >= keep;
    }

    private static int Available(FarmWorld world, IDictionary<int, int> reserved, int itemId) =>
        world.Own(itemId) - (reserved.TryGetValue(itemId, out var taken) ? taken : 0);

    private static void Reserve(IDictionary<int, int> reserved, int itemId, int count) =>
        reserved[itemId] = (reserved.TryGetValue(itemId, out var taken) ? taken : 0) + count;
}
