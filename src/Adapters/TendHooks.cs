using System;
using System.Collections.Generic;
using ExiledToolkit.Kit;
using GameCore.HotUpdate.Battle.Logic;

namespace FarmHub.Adapters;

/// <summary>
/// The game's Tend Garden, taken over while TendFromPresets is on: a harvested pot is queued to be
/// sown from its preset instead of opening the plant screen, and a patrol the player started asks
/// for the presets' planting and fertilizing after it.
/// </summary>
internal static class TendHooks
{
    private static readonly List<long> Sows = new();
    private static bool _isPatrolDue;

    /// <summary>Whether a pot's preset has a seed for it; a pot without one opens the plant screen as usual.</summary>
    public static Func<long, bool> CanSow = _ => false;

    public static bool IsOn;

    /// <summary>True around the plug-in's own Tend all, which plants and fertilizes by itself.</summary>
    public static bool IsOwnBatch;

    public static bool HasSows => Sows.Count > 0;

    public static void Apply(PatchKit kit)
    {
        kit.Patch(typeof(PlantChoreBatchManager), nameof(PlantChoreBatchManager.OpenReplantPanel), typeof(TendHooks), prefix: nameof(BeforeReplant));
        kit.Patch(typeof(PlantChoreBatchManager), nameof(PlantChoreBatchManager.OnBatchRequest), typeof(TendHooks), postfix: nameof(AfterBatch));
    }

    public static IReadOnlyList<long> TakeSows()
    {
        var sows = Sows.ToArray();
        Sows.Clear();
        return sows;
    }

    public static bool TakePatrol()
    {
        var isDue = _isPatrolDue;
        _isPatrolDue = false;
        return isDue;
    }

    /// <summary>False skips the game's plant screen: the pot is sown from its preset instead.</summary>
    private static bool BeforeReplant(long potId)
    {
        if (!IsOn || !CanSow(potId)) return true;
        Sows.Add(potId);
        return false;
    }

    private static void AfterBatch()
    {
        if (IsOn && !IsOwnBatch) _isPatrolDue = true;
    }
}
