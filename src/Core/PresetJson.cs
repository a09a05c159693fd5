using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace FarmHub.Core;

/// <summary>One seed step: a seed and how many of it to keep back (0 keeps nothing).
/// In the JSON each preset's "seeds" object maps pot capacity -> [{"item": <seed id>, "keep": n}, ...],
/// so one seed can sit at several capacities with its own keep for each.</summary>
public sealed record SeedStep(int ItemId, int KeepAtLeast);

/// <summary>One override row of the per-crop fertilizer editor: the plant, its fertilizer order and
/// what to do when those run out. On disk the rows sit in a preset's "perCrop" array.</summary>
public sealed record CropFertilizer(int PlantId, IReadOnlyList<int> Order, WhenOut WhenOut);

/// <summary>The presets file codec. No I/O -- a preset is just a portable choice of fertilizers
/// and seeds, so the file can carry several of them and be shared between players.</summary>
public static class PresetJson
{
    private const int MaxNameLength = 40;
    private const int MaxKeep = 9999;

    /// <summary>Parses a presets file.
    /// Returns null when the text is no JSON object with a "presets" array; an empty array is a
    /// real answer (no presets yet). Presets without an id are dropped, non-positive ids are
    /// skipped, step keeps are clamped, and a duplicate seed within a step or a duplicate per-crop
    /// plant keeps its first row. Unlisted keys are ignored.</summary>
    public static PresetBook? ReadBook(string text)
    {
        if (Parse(text) is not JsonObject root || root["presets"] is not JsonArray presets)
            return null;
        var uses = new Dictionary<string, string>();
        var overrides = new Dictionary<string, IReadOnlyDictionary<long, string>>();
        if (root["uses"] is JsonObject useObject)
            foreach (var (use, node) in useObject)
                if (PresetBook.IsUse(use) && Text(node) is { Length: > 0 } presetId)
                    uses[use] = presetId;
        if (root["saves"] is JsonObject savesObject)
            foreach (var (key, node) in savesObject)
                if (node is JsonObject pots)
                    overrides[key] = ReadOverrides(pots);
        return new PresetBook(
            presets.OfType<JsonObject>().Select(ReadPreset).Where(preset => preset.Id.Length > 0).ToList(),
            uses, overrides);
    }

    /// <summary>A book's file text: the presets in list order, then "uses" by name and "saves" by
    /// key (each save's overrides by ascending pot id, empty saves left out).</summary>
    public static string WriteBook(PresetBook book)
    {
        using var stream = new MemoryStream();
        using (var json = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
        {
            json.WriteStartObject();
            json.WriteNumber("version", 1);
            json.WriteStartArray("presets");
            foreach (var preset in book.Presets)
                WritePreset(json, preset);
            json.WriteEndArray();
            json.WriteStartObject("uses");
            // Ordinal ordering makes the output independent of dictionary order and culture.
            foreach (var (name, id) in book.Uses.OrderBy(pair => pair.Key, StringComparer.Ordinal))
                json.WriteString(name, id);
            json.WriteEndObject();
            json.WriteStartObject("saves");
            // Saves without overrides are omitted, so reading the file back yields no entry for
            // them.
            foreach (var (key, pots) in book.Overrides.Where(save => save.Value.Count > 0).OrderBy(save => save.Key, StringComparer.Ordinal))
            {
                json.WriteStartObject(key);
                foreach (var (potId, presetId) in pots.OrderBy(pair => pair.Key))
                    json.WriteString(potId.ToString(CultureInfo.InvariantCulture), presetId);
                json.WriteEndObject();
            }
            json.WriteEndObject();
            json.WriteEndObject();
        }
        return Encoding.UTF8.GetString(stream.ToArray()); // finishes on dispose, before the read-out
    }
    /// <summary>
    /// Reads one preset object together with its own "uses" list. It returns null only when the
    /// text is not a JSON object.
    /// </summary>
    public static PresetEdit? ReadEdit(string text, string fallbackName)
    {
        if (Parse(text) is not JsonObject root)
            return null;
        var preset = ReadPreset(root);
        // An empty or all-blank name takes the fallback as given, without trimming or the length
        // cap.
        if (preset.Name.Length == 0)
            preset = preset with { Name = fallbackName };
        // Unknown use names are dropped and repeats collapse to their first occurrence.
        var uses = root["uses"] is JsonArray usesList
            ? usesList.Select(Text).OfType<string>().Where(PresetBook.IsUse).Distinct().ToList()
            : new List<string>();
        return new PresetEdit(preset, uses);
    }

    /// <summary>Writes one preset as a JSON object.</summary>
    public static void WritePreset(Utf8JsonWriter json, FarmPreset preset)
    {
        json.WriteStartObject();
        WritePresetFields(json, preset);
        json.WriteEndObject();
    }

    /// <summary>
    /// Writes no enclosing braces, so a caller can add its own keys to the same object.
    /// </summary>
    public static void WritePresetFields(Utf8JsonWriter json, FarmPreset preset)
    {
        json.WriteString("id", preset.Id);
        json.WriteString("name", preset.Name);
        json.WriteStartObject("seeds");
        // Empty steps are left out. Capacities are written in invariant digits so ReadPreset's strict
        // parse accepts them.
        foreach (var (capacity, steps) in preset.Seeds.Where(pair => pair.Value.Count > 0).OrderBy(pair => pair.Key))
        {
            json.WriteStartArray(capacity.ToString(CultureInfo.InvariantCulture));
            foreach (var step in steps)
            {
                json.WriteStartObject();
                json.WriteNumber("item", step.ItemId);
                json.WriteNumber("keep", step.KeepAtLeast);
                json.WriteEndObject();
            }
            json.WriteEndArray();
        }
        json.WriteEndObject();
        WriteInts(json, "ferts", preset.Fertilizers);
        json.WriteStartArray("perCrop");
        foreach (var edit in preset.PerCrop)
        {
            json.WriteStartObject();
            json.WriteNumber("plant", edit.PlantId);
            WriteInts(json, "order", edit.Order);
            // Every value other than None is written as "preset", which the reader maps back to
            // Preset.
            json.WriteString("whenOut", edit.WhenOut == WhenOut.None ? "none" : "preset");
            json.WriteEndObject();
        }
        json.WriteEndArray();
        json.WriteBoolean("skipUnsuitable", preset.SkipUnsuitable);
        json.WriteBoolean("fertilize", preset.Fertilize);
        json.WriteBoolean("autoReplant", preset.AutoReplant);
    }

    private static FarmPreset ReadPreset(JsonObject node)
    {
        var name = (Text(node["name"]) ?? "").Trim();
        var seeds = new Dictionary<int, IReadOnlyList<SeedStep>>();
        var perCrop = new List<CropFertilizer>();
        if (node["seeds"] is JsonObject seedSteps)
            foreach (var (capacityText, nodes) in seedSteps)
                if (int.TryParse(capacityText, NumberStyles.None, CultureInfo.InvariantCulture, out var capacity)
                    && capacity > 0 && nodes is JsonArray steps)
                    seeds[capacity] = ReadSteps(steps);
        if (node["perCrop"] is JsonArray rows)
            foreach (var rowNode in rows.OfType<JsonObject>())
            {
                var plantId = Int(rowNode["plant"]) ?? 0;
                // The first row for a plant wins. A repeated fertilizer in its order keeps its
                // first position, and any whenOut other than "none" reads as Preset.
                if (plantId > 0 && perCrop.All(existing => existing.PlantId != plantId))
                    perCrop.Add(new CropFertilizer(plantId,
                        Ints(rowNode["order"]).Distinct().ToList(),
                        Text(rowNode["whenOut"]) == "none" ? WhenOut.None : WhenOut.Preset));
            }
        // Distinct keeps the first occurrence of each id, so the fertilizer order is preserved.
        var fertilizers = Ints(node["ferts"]).Distinct().ToList();
        // The name is cut to 40 characters after trimming. When the flags are missing or not
        // booleans, skipUnsuitable and fertilize default to true and autoReplant to false.
        return new FarmPreset(Text(node["id"]) ?? "", name.Length > MaxNameLength ? name[..MaxNameLength] : name,
            seeds, fertilizers, perCrop,
            Bool(node["skipUnsuitable"]) ?? true, Bool(node["fertilize"]) ?? true, Bool(node["autoReplant"]) ?? false);
    }

    private static IReadOnlyList<SeedStep> ReadSteps(JsonArray nodes)
    {
        var steps = new List<SeedStep>();
        foreach (var node in nodes.OfType<JsonObject>())
        {
            var itemId = Int(node["item"]) ?? 0;
            // The first row for a seed wins. Keep is clamped to 0..9999, so 12000 becomes 9999, -3
            // becomes 0, and a missing keep becomes 0.
            if (itemId > 0 && steps.All(existing => existing.ItemId != itemId))
                steps.Add(new SeedStep(itemId, Math.Clamp(Int(node["keep"]) ?? 0, 0, MaxKeep)));
        }
        return steps;
    }

    private static IReadOnlyDictionary<long, string> ReadOverrides(JsonObject pots)
    {
        var overrides = new Dictionary<long, string>();
        foreach (var (potId, node) in pots)
            if (long.TryParse(potId, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var id)
                && Text(node) is { Length: > 0 } presetId)
                overrides[id] = presetId;
        return overrides;
    }

    private static void WriteInts(Utf8JsonWriter json, string name, IEnumerable<int> values)
    {
        json.WriteStartArray(name);
        foreach (var value in values)
            json.WriteNumberValue(value);
        json.WriteEndArray();
    }

    private static JsonNode? Parse(string text)
    {
        // Malformed text yields null instead of an exception.
        try { return JsonNode.Parse(text); }
        catch (JsonException) { return null; }
    }

    private static IEnumerable<int> Ints(JsonNode? node) =>
        node is not JsonArray values ? Enumerable.Empty<int>() : values.Select(Int).Where(id => id is > 0).Select(id => id!.Value);

    /// <summary>
    /// Only JSON numbers within int range count, so the cast never overflows. Fractions truncate
    /// toward zero: 2.9 reads as 2 and -0.5 as 0, which callers then drop as non-positive.
    /// </summary>
    private static int? Int(JsonNode? node) =>
        node is JsonValue value && value.TryGetValue(out double number) && number >= int.MinValue && number <= int.MaxValue
            ? (int)number : null;

    private static bool? Bool(JsonNode? node) =>
        node is JsonValue value && value.TryGetValue(out bool flag) ? flag : null;

    private static string? Text(JsonNode? node) =>
        node is JsonValue value && value.TryGetValue(out string? text) ? text : null;
}
