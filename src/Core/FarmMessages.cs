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

    /// <summary>Done count, then the shortfall and refusal notes when any, space-joined.</summary>
    private static string Batch(
        Counted done,
        int count,
        Phrase shortfall,
        int shortCount,
        int refusedCount,
        bool isChinese)
    {
        // The done count always leads, even when it is zero.
        var parts = new List<string> { done.Say(isChinese, count) };

        // Notes are added only for positive counts, so a batch with no shortfall or refusal is a
        // single phrase.
        if (shortCount > 0)
        {
            parts.Add(shortfall.Say(isChinese, shortCount));
        }

        if (refusedCount > 0)
        {
            parts.Add(Texts.GameRefused.Say(isChinese, refusedCount));
        }

        // With done, shortfall and refusal present, this gives three phrases joined by single
        // spaces.
        return string.Join(" ", parts);
    }
}
