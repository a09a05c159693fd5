using System;

namespace FarmHub.Core;

/// <summary>
/// Every reachable result of a farm-facing operation, as reasons.
/// </summary>
public abstract record FarmOutcome
{
    /// <summary>
    /// The private constructor closes the hierarchy: only records nested here can derive from
    /// FarmOutcome, so code that switches over it can treat these cases as the full set. A new
    /// outcome means adding a nested record here and giving every such switch an arm for it. The C#
    /// compiler still does not see the set as exhaustive, so switch expressions keep needing a
    /// discard arm to avoid the warning.
    /// </summary>
    private FarmOutcome() { }

    /// <summary>Not in a playable game.</summary>
    public sealed record NoGame : FarmOutcome;

    /// <summary>The game is loaded but state we write into isn't present yet; retry later.</summary>
    public sealed record NotReady(string Reason) : FarmOutcome;

    /// <summary>Something the outcome referred to has despawned between resolution and use.</summary>
    public sealed record Gone : FarmOutcome;

    /// <summary>
    /// <para>Pots a plant was added to (0 when nothing was planted).</para>
    /// <para><paramref name="NoSeed"/> — pots with no seed in storage.
    /// <paramref name="RefusedCount"/> — pots that refused the plant.</para>
    /// </summary>
    public sealed record Planted(int Count, int NoSeed, int RefusedCount) : FarmOutcome;

    /// <summary>A single pot was planted with a crop.</summary>
    public sealed record PlantedOne(string Pot, string Crop) : FarmOutcome;

    /// <summary>The pot already holds a plant.</summary>
    public sealed record NotEmpty(string Pot) : FarmOutcome;

    /// <summary>The pot has no preset assigned.</summary>
    public sealed record NoPreset(string Pot) : FarmOutcome;

    /// <summary>No seed in storage for the pot's preset.</summary>
    public sealed record NoSeedFor(string Pot, string Preset) : FarmOutcome;

    /// <summary>
    /// Pots a fertilizer was applied to (0 when nothing was fertilized).
    /// <paramref name="NoFert"/> — pots with no fertilizer in storage.
    /// <paramref name="RefusedCount"/> — pots that could not be fertilized.
    /// </summary>
    public sealed record Fertilizing(int Count, int NoFert, int RefusedCount) : FarmOutcome;

    /// <summary>No pot had anything to plant.</summary>
    public sealed record NothingToPlant : FarmOutcome;

    /// <summary>No pot accepts fertilizer.</summary>
    public sealed record NothingToFertilize : FarmOutcome;

    /// <summary>
    /// One tend step on a single pot; <paramref name="Action"/> records which step was taken.
    /// </summary>
    public sealed record Tending(string Pot, TendAction Action) : FarmOutcome;

    /// <summary>Tending every pot at once: how many were planted and how many fertilized. <paramref name="IsTending"/> records which mode the press ran in.</summary>
    public sealed record TendedAll(bool IsTending, int PlantedCount, int FertilizedCount) : FarmOutcome;

    /// <summary>The pot has nothing to tend.</summary>
    public sealed record NothingToTend(string Pot) : FarmOutcome;

    /// <summary>Pots planted and fertilized from their assigned presets.</summary>
    public sealed record FromPresets(int PlantedCount, int FertilizedCount) : FarmOutcome;

    /// <summary>The pot refused the action.</summary>
    public sealed record Refused(string Pot) : FarmOutcome;

    /// <summary>The robot targeted no longer exists.</summary>
    public sealed record RobotGone : FarmOutcome;

    /// <summary>
    /// The robot's tier was set.
    /// </summary>
    public sealed record RobotTierSet(string Robot) : FarmOutcome;

    /// <summary>
    /// An automatic run finished: pots planted, robot tiers handled, and how
    /// many of those tiers were emptied.
    /// </summary>
    public sealed record AutoDone(int PlantedCount, int RobotTiers, int RobotTiersEmptied = 0) : FarmOutcome;
}
