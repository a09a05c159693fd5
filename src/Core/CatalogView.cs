/*
 * Turns a FarmCatalog into one JSON object with four arrays: kinds, crops, seeds and ferts. Each
 * entry carries an id, a name, an icon and a few numbers. Every array is sorted by a fixed key, so
 * the same catalog yields the same text whatever the order of its dictionaries. Fractional values
 * are rounded before they are written.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace FarmHub.Core;

/// <summary>
/// What the panel needs to *draw* the farm: pot kinds, plants and their icons. None of
/// it is a decision — nothing here knows about presets, floors or robots.
/// </summary>
public static class CatalogView
{
    public static string Write(FarmCatalog catalog)
    {
        using var stream = new MemoryStream();
        // The writer lives in its own using block that closes before the stream is read. Disposing
        // it flushes the buffered JSON into the stream, so reading earlier would return bytes that
        // are missing the end.
        using (var json = new Utf8JsonWriter(stream))
        {
            json.WriteStartObject();

            json.WriteStartArray("kinds");
            // Kinds sort by capacity, with id breaking ties: two kinds of capacity 4 come out in
            // id order, after every kind of capacity 2.
            foreach (var kind in catalog.Kinds.Values.OrderBy(kind => kind.Capacity).ThenBy(kind => kind.Id))
            {
                json.WriteStartObject();
                json.WriteNumber("id", kind.Id);
                json.WriteString("name", kind.Name);
                json.WriteString("icon", kind.Icon);
                json.WriteNumber("cap", kind.Capacity);
                // Two decimal places are kept, so a light of 0.8333 is written as 0.83; heat,
                // faster and fertilizer speed are rounded the same way.
                json.WriteNumber("light", Math.Round(kind.Light, 2));
                json.WriteNumber("heat", Math.Round(kind.Heat, 2));
                json.WriteBoolean("power", kind.NeedsPower);
                json.WriteNumber("faster", Math.Round(kind.Faster, 2));
                json.WriteEndObject();
            }
            json.WriteEndArray();

            json.WriteStartArray("crops");
            foreach (var crop in catalog.Crops.Values.OrderBy(crop => crop.PlantId))
            {
                json.WriteStartObject();
                json.WriteNumber("id", crop.PlantId);
                json.WriteString("name", crop.Name);
                json.WriteString("icon", crop.Icon);
                json.WriteNumber("size", crop.Size);
                // Crop hours keep one decimal place, so 12.34 is written as 12.3.
                json.WriteNumber("grow", Math.Round(crop.GrowHours, 1));
                json.WriteNumber("harvest", Math.Round(crop.HarvestHours, 1));
                json.WriteBoolean("feed", crop.NeedsDailyFeed);
                json.WriteEndObject();
            }
            json.WriteEndArray();

            json.WriteStartArray("seeds");
            foreach (var seed in catalog.Seeds.Values.OrderBy(seed => seed.ItemId))
            {
                json.WriteStartObject();
                json.WriteNumber("id", seed.ItemId);
                json.WriteString("name", seed.Name);
                json.WriteString("icon", seed.Icon);
                json.WriteNumber("plant", seed.PlantId);
                json.WriteEndObject();
            }
            json.WriteEndArray();

            json.WriteStartArray("ferts");
            foreach (var fert in catalog.Fertilizers.Values.OrderBy(fert => fert.ItemId))
            {
                json.WriteStartObject();
                json.WriteNumber("id", fert.ItemId);
                json.WriteString("name", fert.Name);
                json.WriteString("icon", fert.Icon);
                json.WriteNumber("speed", Math.Round(fert.Speed, 2));
                json.WriteEndObject();
            }
            json.WriteEndArray();

            json.WriteEndObject();
        }
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
