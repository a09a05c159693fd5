/*
 * Builds the JSON text the panel reads about a farm. NotReady writes only a false ready flag, a
 * note and the settings. Ready first gets a FarmPlan from Plan, or takes one passed in, and then
 * writes counts, pots, rooms and floors, robots, presets, owned items and settings, in that order,
 * inside the single root object opened by Write. NeedsYou counts pots from the same kind of plan.
 * Pots whose kind is missing from the catalog are skipped by the pot listings, the counts and the
 * plan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FarmHub.Core;

/// <summary>
/// The one thing the hub's panel wants to know about a farm, as a JSON document:
/// every pot with what it holds, what is wrong with it, and what preset would be
/// planted in it; every room with its floor; every robot with its battery and tiers.
/// </summary>
public static class FarmView
{
    // A farm that cannot be read yet: before Begin, or while the game is still saving.
    public static string NotReady(string note, ViewSettings settings) => Write(json =>
    {
        // A not-ready document has no counts, pots, robots or presets: just this flag, the note
        // and the settings.
        json.WriteBoolean("ready", false);
        json.WriteString("note", note);
        WriteSettings(json, settings);
    });

    /// <summary>
    /// Computes the plan first, so each pot's rule can sit beside what the planner
    /// decided for it — and writes the document from both.
    /// </summary>
    public static string Ready(FarmWorld world, PresetBook book, ViewSettings settings,
        IReadOnlyDictionary<(long Robot, int Tier), int>? filled = null)
        => Ready(world, book, settings, Plan(world, book), filled ?? new Dictionary<(long, int), int>());

    /// <summary>
    /// This overload takes a plan that is already computed, so a caller that holds one can write
    /// the view without planning again. The filled map is passed unchanged to each robot's tier
    /// check.
    /// </summary>
    public static string Ready(FarmWorld world, PresetBook book, ViewSettings settings, FarmPlan plan,
        IReadOnlyDictionary<(long Robot, int Tier), int> filled) => Write(json =>
    {
        // This one sorted list feeds the counts, the pot array and the rooms, so all three
        // describe the same set of pots. It is ordered by floor, then area, then id.
        var pots = Shown(world).OrderBy(pot => pot.Floor).ThenBy(pot => pot.Area).ThenBy(pot => pot.Id).ToList();

        json.WriteBoolean("ready", true);
        // True whenever the world has a save key, which is the key used for per-pot preset
        // overrides.
        json.WriteBoolean("saved", world.SaveKey is not null);
        json.WriteNumber("floor", world.PlayerFloor);

        WriteCounts(json, pots, plan, settings);

        json.WriteStartArray("pots");
        foreach (var pot in pots)
            WritePot(json, world, book, pot, plan, settings);
        json.WriteEndArray();

        WriteRooms(json, world, pots);

        json.WriteStartArray("robots");
        foreach (var robot in world.Robots.OrderBy(robot => robot.Floor).ThenBy(robot => robot.Id))
            WriteRobot(json, world, book, robot, filled);
        json.WriteEndArray();

        json.WriteStartArray("presets");
        foreach (var preset in book.Presets)
            WritePreset(json, book, preset);
        json.WriteEndArray();

        json.WriteStartObject("owned");
        // Items with a count of zero or less are left out. The ids become property names written
        // in invariant culture and sorted ascending, for example {"12":3,"40":1}.
        foreach (var (itemId, count) in world.Owned.Where(pair => pair.Value > 0).OrderBy(pair => pair.Key))
            json.WriteNumber(itemId.ToString(System.Globalization.CultureInfo.InvariantCulture), count);
        json.WriteEndObject();

        WriteSettings(json, settings);
    });

    /// <summary>
    /// How many pots are asking for something right now: a crop to plant, or a chore
    /// done by hand.
    /// </summary>
    public static int NeedsYou(FarmWorld world, PresetBook book) => NeedsYou(world, Plan(world, book));

    /// <summary>
    /// A pot counts once if it needs a chore, or if the plan chose a seed for it; a pot that has
    /// both still adds 1. A plantable pot with no preset has a null choice, so it only counts when
    /// it also needs a chore.
    /// </summary>
    public static int NeedsYou(FarmWorld world, FarmPlan plan)
    {
        var count = 0;
        foreach (var pot in world.Pots)
        {
            if (!world.Catalog.Kinds.ContainsKey(pot.KindId)) continue;
            if (FarmRun.NeededChore(pot) is not null
                || (plan.Plant.TryGetValue(pot.Id, out var choice) && choice is not null))
                count++;
        }
        return count;
    }

    /// <summary>
    /// Works out what to put in every pot the farm would fill: a seed for each pot that
    /// can be planted, a fertilizer for each that can be fed, by the preset that decides
    /// the pot. A pot with no preset gets nothing.
    /// </summary>
    public static FarmPlan Plan(FarmWorld world, PresetBook book)
    {
        // One planning dictionary is passed to every Picks call, in FloorFirst order.
        var planning = new Dictionary<int, int>();
        var plant = new Dictionary<long, PlantChoice?>();
        var fertilize = new Dictionary<long, int>();

        foreach (var pot in FarmRun.FloorFirst(world))
        {
            if (!world.Catalog.Kinds.TryGetValue(pot.KindId, out var kind)) continue;

            var preset = book.PresetFor(world.SaveKey, pot);
            // Planting is checked before feeding, so a pot gets at most one entry. A pot that is
            // neither plantable nor feedable gets none. With no preset, a plantable pot is stored
            // as null, so it still reads as plantable, and a feedable pot is stored as 0.
            if (FarmRun.CanPlant(pot))
                plant[pot.Id] = preset is null
                    ? null
                    : Picks.Seed(pot, kind, preset, world, planning);
            else if (FarmRun.CanFertilize(pot))
                fertilize[pot.Id] = preset is null
                    ? 0
                    : Picks.Fertilizer(pot.PlantId, kind.Capacity, preset, world, planning);
        }

        return new FarmPlan(plant, fertilize);
    }

    // ------------------------------------------------------------------ rules

    /// <summary>
    /// A ripe crop within <paramref name="rotWarnHours"/> of spoiling.
    /// </summary>
    public static bool IsRottingSoon(Pot pot, int rotWarnHours)
        => pot.State == PotState.Ripe && pot.HoursToRot is { } rot && rot <= rotWarnHours;

    // Progress as a whole percentage, rounded rather than truncated.
    internal static int PercentShown(float progress)
        => (int)Math.Round(Math.Clamp(progress, 0f, 1f) * 100f, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Negative hours show as 0, and one decimal place is kept, so 3.46 becomes 3.5.
    /// </summary>
    internal static double HoursShown(float hours) => Math.Round(Math.Max(0f, hours), 1);

    // The battery as a whole percentage of its capacity; a robot with no capacity shows empty.
    internal static int BatteryShown(Robot robot)
        => robot.BatteryMax > 0f
            ? (int)Math.Round(Math.Clamp(robot.Battery / robot.BatteryMax, 0f, 1f) * 100f, MidpointRounding.AwayFromZero)
            : 0;

    /// <summary>
    /// Pots whose kind is missing from the catalog are dropped here, so they appear in no count,
    /// pot entry, room or floor.
    /// </summary>
    private static IEnumerable<Pot> Shown(FarmWorld world)
        => world.Pots.Where(pot => world.Catalog.Kinds.ContainsKey(pot.KindId));

    /// <summary>
    /// The plant count includes only pots with a chosen seed. The fert count includes only nonzero
    /// fertilizer ids, so pots without a preset are left out of both.
    /// </summary>
    private static void WriteCounts(Utf8JsonWriter json, IReadOnlyList<Pot> pots, FarmPlan plan, ViewSettings settings)
    {
        json.WriteStartObject("counts");
        json.WriteNumber("total", pots.Count);
        json.WriteNumber("ripe", pots.Count(pot => pot.State == PotState.Ripe));
        json.WriteNumber("rot", pots.Count(pot => IsRottingSoon(pot, settings.RotWarnHours)));
        // A pot with pests, weeds or both adds one to this count.
        json.WriteNumber("pests", pots.Count(pot => (pot.Problems & (Problems.Pests | Problems.Weeds)) != 0));
        json.WriteNumber("dry", pots.Count(pot => pot.Problems.HasFlag(Problems.Dry)));
        json.WriteNumber("empty", pots.Count(pot => pot.State == PotState.Empty));
        json.WriteNumber("plant", plan.Plant.Values.Count(choice => choice is not null));
        json.WriteNumber("fert", plan.Fertilize.Values.Count(fertId => fertId != 0));
        json.WriteEndObject();
    }

    private static void WritePot(Utf8JsonWriter json, FarmWorld world, PresetBook book, Pot pot,
        FarmPlan plan, ViewSettings settings)
    {
        // PresetOf returns the deciding preset together with the name of the rule that chose it,
        // for the preset and from fields.
        var (preset, from) = PresetOf(book, world.SaveKey, pot);

        json.WriteStartObject();
        json.WriteString("id", pot.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        json.WriteNumber("kind", pot.KindId);
        json.WriteNumber("floor", pot.Floor);
        json.WriteNumber("area", pot.Area);
        json.WriteString("room", world.AreaName(pot.Area));
        json.WriteString("state", StateName(pot.State));
        json.WriteNumber("plant", pot.PlantId);

        WriteProblems(json, pot.Problems);
        json.WriteNumber("progress", PercentShown(pot.Progress));
        // ripeIn is filled only while the pot is growing and rotIn only while it is ripe. In every
        // other state, or when the hours are null, the field is written as JSON null.
        WriteHours(json, "ripeIn", pot.State == PotState.Growing ? pot.HoursToRipe : null);
        WriteHours(json, "rotIn", pot.State == PotState.Ripe ? pot.HoursToRot : null);

        json.WriteBoolean("rotSoon", IsRottingSoon(pot, settings.RotWarnHours));
        json.WriteNumber("fert", pot.FertId);
        json.WriteBoolean("pending", pot.IsPending);
        json.WriteBoolean("robot", pot.RobotId != 0);
        json.WriteBoolean("powered", pot.IsPowered);

        json.WriteString("preset", preset?.Id ?? "");
        json.WriteString("from", from);

        // canPlant is true whenever the plan holds an entry for the pot, even a null one. The next
        // object appears only when a seed was actually chosen.
        if (plan.Plant.TryGetValue(pot.Id, out var choice))
        {
            json.WriteBoolean("canPlant", true);
            if (choice is not null)
            {
                json.WriteStartObject("next");
                json.WriteNumber("seed", choice.SeedItemId);
                json.WriteNumber("count", choice.SeedCount);
                json.WriteNumber("fert", choice.FertId);
                json.WriteEndObject();
            }
        }
        else json.WriteBoolean("canPlant", false);

        // nextFert is present only for pots in the fertilize map. Its value is 0 when no preset
        // decided the pot.
        if (plan.Fertilize.TryGetValue(pot.Id, out var fert)) json.WriteNumber("nextFert", fert);

        // An empty string means the pot needs no chore.
        json.WriteString("chore", FarmRun.NeededChore(pot) is { } action ? ChoreName(action) : "");

        json.WriteEndObject();
    }

    // The preset that decides this pot, and which rule said so — named, so the panel's
    // "why this plant" can name it.
    private static (FarmPreset? Preset, string From) PresetOf(PresetBook book, string? saveKey, Pot pot)
    {
        // Rules are tried in order: a per-pot override, then the pot's room, then its floor, then
        // "all". A rule whose preset id cannot be found falls through to the next one. If nothing
        // matches, the result is a null preset and an empty rule name.
        var preset = book.Find(book.OverrideFor(saveKey, pot.Id));
        if (preset is not null) return (preset, "pot");

        foreach (var (use, @from) in new[]
        {
            (PresetBook.AreaUse(pot.Area), "room"),
            (PresetBook.FloorUse(pot.Floor), "floor"),
            ("all", "all"),
        })
            if (book.Uses.TryGetValue(use, out var id) && book.Find(id) is { } used)
                return (used, from);

        return (null, "");
    }

    private static void WriteRooms(Utf8JsonWriter json, FarmWorld world, IReadOnlyList<Pot> pots)
    {
        json.WriteStartArray("rooms");
        // Pots with area 0 form no room. Each room is listed with the lowest floor among its pots
        // and sorted by that floor, then by area id.
        foreach (var group in pots.Where(pot => pot.Area != 0)
                                  .GroupBy(pot => pot.Area)
                                  .OrderBy(group => group.Min(pot => pot.Floor))
                                  .ThenBy(group => group.Key))
        {
            json.WriteStartObject();
            json.WriteNumber("area", group.Key);
            json.WriteString("name", world.AreaName(group.Key));
            json.WriteNumber("floor", group.Min(pot => pot.Floor));
            json.WriteEndObject();
        }
        json.WriteEndArray();

        json.WriteStartArray("floors");
        // Floors are the distinct floors of the shown pots and of all robots, in ascending order.
        // Pots on 1 and 101 plus a robot on 1 give [1,101].
        foreach (var floor in pots.Select(pot => pot.Floor).Concat(world.Robots.Select(robot => robot.Floor))
                                  .Distinct().OrderBy(floor => floor))
            json.WriteNumberValue(floor);
        json.WriteEndArray();
    }

    private static void WriteRobot(Utf8JsonWriter json, FarmWorld world, PresetBook book, Robot robot,
        IReadOnlyDictionary<(long Robot, int Tier), int> filled)
    {
        // A robot's preset is chosen by its floor alone, not by any pot or room rule.
        var preset = book.PresetForFloor(robot.Floor);

        json.WriteStartObject();
        json.WriteString("id", robot.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        json.WriteString("name", robot.Name);
        json.WriteNumber("floor", robot.Floor);
        json.WriteNumber("battery", BatteryShown(robot));
        json.WriteBoolean("on", robot.IsOn);
        json.WriteString("preset", preset?.Id ?? "");

        // Whether following the floor's preset right now would put this tier back the
        // way it is.
        json.WriteStartArray("tiers");
        for (var tier = 0; tier < robot.Tiers.Count; tier++)
        {
            var choice = robot.Tiers[tier];
            json.WriteStartObject();
            json.WriteNumber("cap", choice.Capacity);
            json.WriteNumber("seed", choice.SeedId);
            json.WriteNumber("fert", choice.FertId);
            // follow is false when the floor has no preset. Otherwise Picks chooses the seed for
            // this tier's capacity, and IsFollowing compares it with the tier, using the filled
            // map.
            json.WriteBoolean("follow", preset is not null
                && Picks.IsFollowing(robot, tier, Picks.PotSizeSeed(world, preset, choice.Capacity), filled));
            json.WriteEndObject();
        }
        json.WriteEndArray();
        json.WriteEndObject();
    }

    private static void WritePreset(Utf8JsonWriter json, PresetBook book, FarmPreset preset)
    {
        json.WriteStartObject();
        PresetJson.WritePresetFields(json, preset);
        json.WriteStartArray("uses");
        foreach (var use in book.UsesOf(preset.Id)) json.WriteStringValue(use);
        json.WriteEndArray();
        json.WriteEndObject();
    }

    /// <summary>
    /// The order of this array fixes the order of names in each pot's problems list. A flag that is
    /// not listed here is never written.
    /// </summary>
    private static readonly (Problems Flag, string Name)[] ProblemNames =
    {
        (Problems.Pests, "pests"), (Problems.Weeds, "weeds"), (Problems.Dry, "dry"),
        (Problems.TooDark, "dark"), (Problems.TooBright, "bright"),
        (Problems.TooCold, "cold"), (Problems.NeedsFeed, "feed"),
    };

    private static void WriteProblems(Utf8JsonWriter json, Problems problems)
    {
        json.WriteStartArray("problems");
        foreach (var (flag, name) in ProblemNames)
            if (problems.HasFlag(flag)) json.WriteStringValue(name);
        json.WriteEndArray();
    }

    private static void WriteHours(Utf8JsonWriter json, string name, float? hours)
    {
        if (hours is { } value) json.WriteNumber(name, HoursShown(value));
        else json.WriteNull(name);
    }

    private static void WriteSettings(Utf8JsonWriter json, ViewSettings settings)
    {
        json.WriteStartObject("settings");
        json.WriteString("key", settings.Key);
        json.WriteNumber("rotWarn", settings.RotWarnHours);
        json.WriteBoolean("robots", settings.IsKeepingRobotsStocked);
        json.WriteEndObject();
    }

    /// <summary>
    /// A state outside these five throws, and the exception stops the whole document from being
    /// written.
    /// </summary>
    private static string StateName(PotState state) => state switch
    {
        PotState.Empty => "empty", PotState.Growing => "growing", PotState.Ripe => "ripe",
        PotState.Withered => "withered", PotState.Poor => "poor",
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, "unknown pot state"),
    };

    /// <summary>
    /// A chore outside these six throws instead of writing an unknown name.
    /// </summary>
    private static string ChoreName(TendAction action) => action switch
    {
        TendAction.Harvest => "harvest", TendAction.Clear => "clear",
        TendAction.Uproot => "uproot", TendAction.Pests => "pests",
        TendAction.Weeds => "weeds", TendAction.Water => "water",
        _ => throw new ArgumentOutOfRangeException(nameof(action), action, "unknown chore"),
    };

    /// <summary>
    /// Every document from this class gets its root object here, so the body lambdas write only
    /// properties. The writer is disposed, which flushes it, before the stream's bytes are decoded
    /// as UTF-8.
    /// </summary>
    private static string Write(Action<Utf8JsonWriter> body)
    {
        using var stream = new MemoryStream();
        using (var json = new Utf8JsonWriter(stream))
        {
            json.WriteStartObject();
            body(json);
            json.WriteEndObject();
        }
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
