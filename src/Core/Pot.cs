/*
 * Snapshot of one pot: placement, growth state and timers, problems, fertilizer, robot link,
 * power, and a set of unsuitable ids.
 */
using System.Collections.Generic;

namespace FarmHub.Core;

public sealed record Pot(
    long Id,
    int KindId,
    int Floor,
    int Area,
    PotState State,
    int PlantId,
    Problems Problems,
    float Progress,
    float? HoursToRipe,
    float? HoursToRot,
    int FertId,
    bool IsPending,
    long RobotId,
    bool IsPowered,
    IReadOnlySet<int> Unsuitable);
