/*
 * Turns each FarmOutcome into the one line of panel text it is shown as, in English or Chinese
 * depending on isChinese. Describe matches the outcome's case and fills that case's Texts phrase
 * with the outcome's fields. Multi-count outcomes go through Lines or Batch, which join their
 * parts with single spaces. IsWorthShowing is true only for an AutoDone or FromPresets with a
 * count above zero, and false for every other case. An outcome type with no match in Describe
 * throws ArgumentOutOfRangeException.
 */
using ExiledToolkit.Kit;
using System.Collections.Generic;
using System.Linq;

namespace FarmHub.Core;

/// <summary>
/// What the panel says after a press. Nouns are the toolkit's shared ones.
/// </summary>
public static class FarmMessages
{
    /// <summary>True when an outcome did something worth a message.</summary>
    public static bool IsWorthShowing(FarmOutcome outcome) => outcome switch
    {
        FarmOutcome.AutoDone auto => auto.PlantedCount > 0
                                     || auto.RobotTiers > 0
                                     || auto.RobotTiersEmptied > 0,
        FarmOutcome.FromPresets fromPresets => fromPresets.PlantedCount > 0 || fromPresets.FertilizedCount > 0,
        _ => false
    };

    /// <summary>The one text an outcome is shown as.</summary>
    public static string Describe(FarmOutcome outcome, bool isChinese) => outcome switch
    {
        FarmOutcome.NoGame => Texts.NoGame.Pick(isChinese),
        FarmOutcome.NotReady notReady => Texts.NotReady.Say(isChinese, notReady.Reason),
        FarmOutcome.Gone => Texts.Gone.Pick(isChinese),
        FarmOutcome.Planted planted => Batch(Texts.Planted, planted.Count, Texts.NoSeedCount, planted.NoSeed, planted.RefusedCount, isChinese),
        FarmOutcome.PlantedOne one => Texts.PlantedOne.Say(isChinese, one.Pot, one.Crop),
        FarmOutcome.NotEmpty notEmpty => Texts.NotEmpty.Say(isChinese, notEmpty.Pot),
        FarmOutcome.NoPreset noPreset => Texts.NoPreset.Say(isChinese, noPreset.Pot),
        FarmOutcome.NoSeedFor noSeed => Texts.NoSeedFor.Say(isChinese, noSeed.Pot, noSeed.Preset),
        FarmOutcome.Fertilizing fertilizing => Batch(Texts.Fertilizing, fertilizing.Count, Texts.NoFertCount, fertilizing.NoFert, fertilizing.RefusedCount, isChinese),
        FarmOutcome.NothingToPlant => Texts.NothingToPlant.Pick(isChinese),
        FarmOutcome.NothingToFertilize => Texts.NothingToFertilize.Pick(isChinese),
        FarmOutcome.Tending tending => Texts.Tending.Say(isChinese, tending.Pot, Texts.ChoreName(tending.Action).Pick(isChinese)),
        FarmOutcome.TendedAll all => Lines(isChinese, (all.IsTending ? Texts.TendingAll : Texts.TendAllRefused).Pick(isChinese),
            (Texts.Planted, all.PlantedCount), (Texts.Fertilizing, all.FertilizedCount)),
        FarmOutcome.NothingToTend nothing => Texts.NothingToTend.Say(isChinese, nothing.Pot),
        FarmOutcome.FromPresets fromPresets => Lines(isChinese, Texts.FromPresetsDone.Pick(isChinese),
            (Texts.Planted, fromPresets.PlantedCount), (Texts.Fertilizing, fromPresets.FertilizedCount)),
        FarmOutcome.Refused refused => Texts.Refused.Say(isChinese, refused.Pot),
        FarmOutcome.RobotGone => Texts.RobotGone.Pick(isChinese),
        FarmOutcome.RobotTierSet robot => Texts.RobotTierSet.Say(isChinese, robot.Robot),
        FarmOutcome.AutoDone auto => Lines(isChinese, null, (Texts.AutoPlanted, auto.PlantedCount),
            (Texts.RobotsSwitched, auto.RobotTiers), (Texts.RobotsOutOfSeeds, auto.RobotTiersEmptied)),
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "unknown outcome"),
    };

    /// <summary>The heading, if any, then each count above zero, space-joined.</summary>
    private static string Lines(bool isChinese, string? heading, params (Counted Text, int Count)[] counts)
    {
        // Parts are kept in a list so an absent heading or a zero count leaves no stray space in
        // the joined text.
        var parts = new List<string>();
        // AutoDone passes a null heading, so its text is made only of its counts.
        if (heading is not null) parts.Add(heading);
        // Zero counts are dropped, keeping argument order. AutoDone with 3 planted, 0 switched and
        // 1 emptied gives two parts; all zeros give an empty string, the same case IsWorthShowing
        // reports false for.
        parts.AddRange(counts.Where(line => line.Count > 0).Select(line => line.Text.Say(isChinese, line.Count)));
        return string.Join(" ", parts);
    }

    /// <summary>Done count, then the shortfall and refusal notes when any, space-joined.</summary>
    private static string Batch(
        Counted done,
        int count,
        Phrase shortfall,
        int shortCount,
        int refusedCount,
        bool isChinese)
    {
        // The done count always leads, even at zero, so a batch outcome never yields an empty
        // string.
        var parts = new List<string> { done.Say(isChinese, count) };

        // The shortfall note appears only when some pots lacked a seed or fertilizer; its phrase
        // is chosen by the caller.
        if (shortCount > 0)
        {
            parts.Add(shortfall.Say(isChinese, shortCount));
        }

        // The refusal note uses the one shared GameRefused phrase for both planting and
        // fertilizing.
        if (refusedCount > 0)
        {
            parts.Add(Texts.GameRefused.Say(isChinese, refusedCount));
        }

        // For example, 4 done, 2 short and 0 refused gives the done text and the shortfall text
        // joined by a space.
        return string.Join(" ", parts);
    }
}
