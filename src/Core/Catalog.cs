/*
 * Keeps read-only tables of pot kinds, crops, seed items and fertilizers keyed by id, and maps ids
 * to display names, falling back to a label such as "Crop 7" for a missing id.
 */
using System.Collections.Generic;

namespace FarmHub.Core;

public sealed record SeedItem(int ItemId, string Name, string Icon, int PlantId);

public sealed record Fertilizer(int ItemId, string Name, string Icon, float Speed);

public sealed record FarmCatalog(
    IReadOnlyDictionary<int, PotKind> Kinds,
    IReadOnlyDictionary<int, Crop> Crops,
    IReadOnlyDictionary<int, SeedItem> Seeds,
    IReadOnlyDictionary<int, Fertilizer> Fertilizers)
{
    public string KindName(int kindId) => Kinds.TryGetValue(kindId, out var k) ? k.Name : $"Pot {kindId}";
    public string CropName(int plantId) => Crops.TryGetValue(plantId, out var c) ? c.Name : $"Crop {plantId}";
    /// <summary>
    /// Seeds are checked first, so an id present in both tables gets the seed name.
    /// </summary>
    public string ItemName(int itemId) =>
        Seeds.TryGetValue(itemId, out var s) ? s.Name :
        Fertilizers.TryGetValue(itemId, out var f) ? f.Name : $"Item {itemId}";
    /// <summary>
    /// Goes from seed item id to its PlantId and then to the crop, and returns null if either
    /// lookup misses.
    /// </summary>
    public Crop? CropOf(int seedItemId) =>
        Seeds.TryGetValue(seedItemId, out var s) && Crops.TryGetValue(s.PlantId, out var c) ? c : null;
}
