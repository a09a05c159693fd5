using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FarmHub.Core;

/// <summary>
/// Builds the HUD's JSON snapshot of the farm; every key is written on each call, with 0, "" or
/// null when there is nothing to show.
/// </summary>
public static class HudView
{
    /// <summary>
    /// The whole payload when there is no farm state to report.
    /// </summary>
    public static string NotReady() => "{\"ready\":false}";

    /// <summary>
    /// Computes the plan here; callers that already hold one can pass it to the other overload.
    /// </summary>
    public static string Ready(FarmWorld world, PresetBook book, int rotWarnHours, bool fromPresets) =>
        Ready(world, book, rotWarnHours, fromPresets, FarmView.Plan(world, book));

    /// <summary>
    /// The serialized HUD, from what the farm already computed.
    /// </summary>
    /// <param name="fromPresets">
    /// True when the plan is made from presets; the HUD reports it as given.
    /// </param>
    public static string Ready(FarmWorld world, PresetBook book, int rotWarnHours, bool fromPresets, FarmPlan plan)
    {
        // A pot whose kind is not in the catalog is excluded from every bucket.
        var pots = world.Pots.Where(pot => world.Catalog.Kinds.ContainsKey(pot.KindId)).ToList();
        // Computed before writing because both the per-pot "then" field and the replant icon read
        // it.
        var replants = Replants(world, book, plan, pots);

        using var stream = new MemoryStream();
        // Scoped so the writer is disposed, and so flushed, before the stream is read; otherwise
        // the bytes may be incomplete.
        using (var json = new Utf8JsonWriter(stream))
        {
            json.WriteStartObject();
            json.WriteBoolean("ready", true);
            json.WriteBoolean("fromPresets", fromPresets);
            json.WriteNumber("stamina", StaminaShown(world));
            json.WriteNumber("cost", world.ChoreCost);

            json.WriteStartArray("pots");
            // The show-id check is required: WritePot indexes ShowIds directly and would throw for
            // a pot missing from it.
            foreach (var pot in pots.Where(pot => pot.State is not PotState.Unavailable && world.ShowIds.ContainsKey(pot.Id)))
                WritePot(json, world, pot, rotWarnHours, replants);
            json.WriteEndArray();

            json.WriteStartArray("empty");
            // Lists every pot the plan holds, including those with a null choice, which come out
            // with seed and count 0.
            foreach (var pot in FarmRun.FloorFirst(world).Where(pot => plan.Plant.ContainsKey(pot.Id)))
                WriteEmpty(json, world, pot, plan.Plant[pot.Id]);
            json.WriteEndArray();

            WriteChores(json, pots);
            // Counts every ripe pot that is not pending and has no robot, whether or not Replants
            // found a seed for it.
            json.WriteNumber("replant", pots.Count(pot => pot.State == PotState.Ripe && !pot.IsPending && pot.RobotId == 0));
            // Unlike the "empty" array, this counts only pots that got a seed.
            json.WriteNumber("plant", plan.Plant.Values.Count(choice => choice != null));
            json.WriteNumber("fert", plan.Fertilize.Values.Count(fertId => fertId != 0));
            WriteIcons(json, pots, replants, plan);

            // A null choice means the plan found no seed; the first such pot in floor order is the
            // one named.
            var empty = FarmRun.FloorFirst(world).Where(pot => plan.Plant.TryGetValue(pot.Id, out var choice) && choice == null).ToList();
            json.WriteNumber("noSeed", empty.Count);
            json.WriteString("noSeedName", empty.Count == 0 ? "" : PotName(world, empty[0]));
            json.WriteEndObject();
        }
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// The seed <c>replant</c> would plant in each ripe pot, keyed by pot id.
    ///
    /// Seeds already claimed by the planting plan are counted as demand first, and ripe pots on
    /// the player's floor are served before the others.
    /// </summary>
    public static IReadOnlyDictionary<long, int> Replants(FarmWorld world, PresetBook book, FarmPlan plan, IEnumerable<Pot> pots)
    {
        // Seeds by item id, summed over choices; choices of seed 5 with counts 3 and 2 give
        // demand[5] = 5.
        var demand = new Dictionary<int, int>();
        foreach (var choice in plan.Plant.Values.Where(choice => choice != null))
            demand[choice!.SeedItemId] = (demand.TryGetValue(choice.SeedItemId, out var n) ? n : 0) + choice.SeedCount;

        var results = new Dictionary<long, int>();
        // With the player on floor 2, pots on floors 1, 2 and 3 are visited as 2, 1, 3; ties fall
        // back to id.
        foreach (var pot in pots.Where(pot => pot.State == PotState.Ripe).OrderBy(pot => pot.Floor != world.PlayerFloor ? 1 : 0).ThenBy(pot => pot.Floor).ThenBy(pot => pot.Id))
        {
            var preset = book.PresetFor(world.SaveKey, pot);
            // Such pots get no entry, so their "then" is written as 0.
            if (preset == null || !world.Catalog.Kinds.TryGetValue(pot.KindId, out var kind))
                continue;

            var choice = Picks.Seed(pot, kind, preset, world, demand);
            if (choice != null)
                results[pot.Id] = choice.SeedItemId;
        }
        return results;
    }

    /// <summary>
    /// The chore a pot needs, in the HUD's own words; empty when it needs none.
    /// </summary>
    public static string Need(Pot pot) => FarmRun.NeededChore(pot) switch
    {
        TendAction.Harvest => "harvest",
        TendAction.Clear => "clear",
        TendAction.Uproot => "uproot",
        TendAction.Pests => "pests",
        TendAction.Weeds => "weeds",
        TendAction.Water => "water",
        _ => pot.Problems.HasFlag(Problems.NeedsFeed) ? "feed" : "",
    };

    /// <summary>
    /// The stamina rounded down to a whole number, or -1 when it is unknown.
    /// </summary>
    internal static int StaminaShown(FarmWorld world) => world.Stamina is { } stamina ? (int)Math.Floor(stamina) : -1;

    /// <summary>
    /// Null unless ripe with known hours; 3.46 hours shows as 3.5.
    /// </summary>
    internal static double? RotShown(Pot pot) => pot.State == PotState.Ripe && pot.HoursToRot is { } hours ? Math.Round(hours, 1) : null;

    private static void WritePot(Utf8JsonWriter json, FarmWorld world, Pot pot, int rotWarnHours, IReadOnlyDictionary<long, int> replants)
    {
        json.WriteStartObject();
        // Invariant culture keeps the text independent of the game's locale.
        json.WriteString("show", world.ShowIds[pot.Id].ToString(System.Globalization.CultureInfo.InvariantCulture));
        json.WriteString("area", world.AreaName(pot.Area));
        json.WriteString("kind", world.Catalog.KindName(pot.KindId));
        if (RotShown(pot) is { } rot)
            json.WriteNumber("rot", rot);
        else
            json.WriteNull("rot");
        json.WriteBoolean("warn", FarmView.IsRottingSoon(pot, rotWarnHours));
        json.WriteString("need", Need(pot));
        json.WriteNumber("then", replants.TryGetValue(pot.Id, out var then) ? then : 0);
        json.WriteEndObject();
    }

    private static void WriteEmpty(Utf8JsonWriter json, FarmWorld world, Pot pot, PlantChoice? choice)
    {
        json.WriteStartObject();
        json.WriteString("id", pot.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        json.WriteString("area", world.AreaName(pot.Area));
        json.WriteString("kind", world.Catalog.KindName(pot.KindId));
        json.WriteNumber("kindId", pot.KindId);
        json.WriteNumber("seed", choice?.SeedItemId ?? 0);
        // This is the amount owned of the seed, not the count the choice needs.
        json.WriteNumber("count", choice == null ? 0 : world.Own(choice.SeedItemId));
        json.WriteEndObject();
    }

    private static void WriteChores(Utf8JsonWriter json, IReadOnlyList<Pot> pots)
    {
        // Feed needs are never counted here, though Need reports them per pot.
        var chores = pots.Where(pot => !pot.IsPending && pot.RobotId == 0).Select(FarmRun.NeededChore).Where(chore => chore.HasValue).ToList();
        json.WriteStartObject("chores");
        json.WriteNumber("harvest", chores.Count(chore => chore == TendAction.Harvest));
        json.WriteNumber("water", chores.Count(chore => chore == TendAction.Water));
        json.WriteNumber("pests", chores.Count(chore => chore == TendAction.Pests));
        json.WriteNumber("weeds", chores.Count(chore => chore == TendAction.Weeds));
        json.WriteNumber("clean", chores.Count(chore => chore is TendAction.Clear or TendAction.Uproot));
        json.WriteEndObject();
    }

    /// <summary>
    /// The icon id for each chore row, taken from the first walked pot that needs that chore.
    /// </summary>
    private static void WriteIcons(Utf8JsonWriter json, IReadOnlyList<Pot> pots, IReadOnlyDictionary<long, int> replants, FarmPlan plan)
    {
        // Same filter as WriteChores, so each icon comes from a pot that the matching count
        // includes.
        var walked = pots.Where(pot => !pot.IsPending && pot.RobotId == 0).ToList();

        int CropFor(TendAction chore) => walked.FirstOrDefault(pot => FarmRun.NeededChore(pot) == chore)?.PlantId ?? 0;

        json.WriteStartObject("icons");
        json.WriteNumber("harvest", CropFor(TendAction.Harvest));
        json.WriteNumber("water", CropFor(TendAction.Water));
        json.WriteNumber("pests", CropFor(TendAction.Pests));
        json.WriteNumber("weeds", CropFor(TendAction.Weeds));
        // The clean row covers both Clear and Uproot; its icon is the kind of the first pot needing either.
        json.WriteNumber("clean", walked.FirstOrDefault(pot => FarmRun.NeededChore(pot) is TendAction.Clear or TendAction.Uproot)?.KindId ?? 0);
        // The first seed replant would plant, in floor order.
        json.WriteNumber("replant", replants.Values.FirstOrDefault());
        // The first seed the planting plan would use.
        json.WriteNumber("plant", plan.Plant.Values.FirstOrDefault(choice => choice != null)?.SeedItemId ?? 0);
        json.WriteNumber("fert", plan.Fertilize.Values.FirstOrDefault(fertId => fertId != 0));
        json.WriteEndObject();
    }

    private static string PotName(FarmWorld world, Pot pot)
    {
        var area = world.AreaName(pot.Area);
        var kind = world.Catalog.KindName(pot.KindId);
        // "kind, area", or the kind alone when the area name is empty.
        return area.Length == 0 ? kind : $"{kind}, {area}";
    }
}
