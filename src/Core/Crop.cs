/*
 * Immutable, value-compared record holding one crop's ids, display text, size, grow and harvest
 * hours, and daily-feed flag.
 */
namespace FarmHub.Core;

public sealed record Crop(int PlantId, string Name, string Icon, int Size, float GrowHours, float HarvestHours, bool NeedsDailyFeed);
