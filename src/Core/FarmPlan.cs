using System.Collections.Generic;

namespace FarmHub.Core;

/// <summary>
/// What one press of the hub would do, computed without doing any of it.
/// </summary>
/// <remarks>
/// <para><see cref="Plant"/> holds the seed picked for each pot; <see cref="Fertilize"/>
/// holds the fertilizer each pot would get, 0 for none.</para>
/// </remarks>
public sealed record FarmPlan(
    IReadOnlyDictionary<long, PlantChoice> Plant,
    IReadOnlyDictionary<long, int> Fertilize);
