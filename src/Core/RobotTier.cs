/*
 * Groups a capacity with a seed item id and a fertilizer item id.
 */
namespace FarmHub.Core;

public sealed record RobotTier(int Capacity, int SeedId, int FertId);
