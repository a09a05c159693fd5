using System;
using System.Collections.Generic;

namespace FarmHub.Core;

/// <summary>
/// What the session caches from the farm, so the grid and the button update only
/// when something they show does. These keys read every field the views show.
/// </summary>
public static class FarmPrint
{
    /// <summary>Folded fields.</summary>
    private struct Print
    {
        /// <summary>The fingerprint.</summary>
        public ulong Value;

        /// <summary>Folds an integer in.</summary>
        public void Add(long value)
            => Value = Mix((Value * 31UL) + (ulong)value + 0x9E3779B97F4A7C15UL);

        /// <summary>Folds a flag in.</summary>
        public void Add(bool value) => Add(value ? 1L : 0L);

        /// <summary>Folds a string in; -1 stands for none. Unicode ordinal hash - no ICU.</summary>
        public void Add(string? text) => Add(text is null ? -1L : StringComparer.Ordinal.GetHashCode(text));

        /// <summary>Folds a maybe time in, to the bit case.</summary>
        public void Add(double? value) => Add(value is { } it ? BitConverter.DoubleToInt64Bits(it) : long.MinValue);

        /// <summary>Folds a pot's own printable fields in.</summary>
        public void AddPot(Pot pot)
        {
            // The fold depends on order. Any field a view shows must also be added here, or a
            // change to it never refreshes that view.
            Add(pot.Id);
            Add(pot.KindId);
            Add(pot.Floor);
            Add(pot.Area);
            Add((int)pot.State);
            Add(pot.PlantId);
            Add((int)pot.Problems);
            Add(pot.FertId);
            Add(pot.IsPending);
            Add(pot.RobotId);
            // The set goes last and is folded without regard to order, because a set has no stable
            // order.
            AddSet(pot.Unsuitable);
        }

        /// <summary>Folds a set in, order-free, its size too.</summary>
        private void AddSet(IReadOnlySet<int> ids)
        {
            // Summing relies on unchecked wrap-around and is commutative, so the order of visits
            // cannot change the result.
            var sum = 0UL;

            // The snapshot is a HashSet; order doesn't matter, so just add all hashes.
            if (ids is HashSet<int> hashSet)
            {
                // The type test lets foreach use HashSet's struct enumerator instead of the
                // interface one. Both branches give the same sum.
                foreach (var id in hashSet)
                {
                    sum += Mix((ulong)id + 0x632BE59BD9B4E019UL);
                }
            }
            else
            {
                foreach (var id in ids)
                {
                    sum += Mix((ulong)id + 0x632BE59BD9B4E019UL);
                }
            }

            // The count goes in too, so sets whose mixed terms happen to sum alike but differ in
            // size still fold differently.
            Add(ids.Count);
            Add((long)sum);
        }

        /// <summary>Folds a map in, order-free (dictionaries have no stable order).</summary>
        public void AddStock(IReadOnlyDictionary<int, int> stock)
        {
            var sum = 0UL;
            
            if (stock is Dictionary<int, int> dict)
            {
                foreach (var item in dict)
                {
                    // The key fills the high 32 bits and the value the low 32. Key 5 with value 3
                    // packs to 0x0000000500000003. A value of -1 keeps only its low bits,
                    // 0xFFFFFFFF.
                    sum += Mix((((ulong)(uint)item.Key << 32) | (uint)item.Value) + 0x632BE59BD9B4E019UL);
                }
            }
            else
            {
                foreach (var item in stock)
                {
                    sum += Mix((((ulong)(uint)item.Key << 32) | (uint)item.Value) + 0x632BE59BD9B4E019UL);
                }
            }

            Add(stock.Count);
            Add((long)sum);
        }

        /// <summary>Folds a name map in - id to name, not an amount held.</summary>
        public void AddNames(IReadOnlyDictionary<int, string> names)
        {
            var sum = 0UL;
            
            if (names is Dictionary<int, string> dict)
            {
                foreach (var name in dict)
                {
                    // Ordinal string hashes are randomized per process in .NET, so these keys
                    // compare only within one run and must never be saved.
                    sum += Mix((((ulong)(uint)name.Key << 32) | (uint)StringComparer.Ordinal.GetHashCode(name.Value))
                               + 0x632BE59BD9B4E019UL);
                }
            }
            else
            {
                foreach (var name in names)
                {
                    sum += Mix((((ulong)(uint)name.Key << 32) | (uint)StringComparer.Ordinal.GetHashCode(name.Value))
                               + 0x632BE59BD9B4E019UL);
                }
            }

            Add(names.Count);
            Add((long)sum);
        }

        /// <summary>One round of a 64-bit finalizer.</summary>
        private static ulong Mix(ulong x)
        {
            // Each step spreads every input bit across the output, so nearby ids give unrelated
            // terms before they are summed.
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;

            return x ^ (x >> 31);
        }
    }

    /// <summary>Key for the HUD button.</summary>
    public static ulong Hud(FarmWorld world, int rotWarnHours, bool fromPresets)
    {
        var fold = new Print();
        fold.Add(world.PlayerFloor);
        fold.Add(HudView.StaminaShown(world));
        fold.Add(world.ChoreCost);
        fold.Add(rotWarnHours);
        fold.Add(fromPresets);
        fold.AddStock(world.Owned);
        fold.AddNames(world.AreaNames);
        // The count goes in before the pots, so lists of different lengths fold differently.
        fold.Add(world.Pots.Count);

        for (var i = 0; i < world.Pots.Count; i++)
        {
            var pot = world.Pots[i];
            fold.AddPot(pot);
            fold.Add(HudView.RotShown(pot));
            fold.Add(FarmView.IsRottingSoon(pot, rotWarnHours));
            // -1 marks a pot with no ShowIds entry.
            fold.Add(world.ShowIds.TryGetValue(pot.Id, out var showId) ? showId : -1);
        }

        return fold.Value;
    }

    /// <summary>
    /// Key for the window. <paramref name="filled"/> is the seed noted for each
    /// robot tier.
    /// </summary>
    public static ulong Window(
        FarmWorld world,
        ViewSettings settings,
        IReadOnlyDictionary<(long Robot, int Tier), int>? filled = null)
    {
        var fold = new Print();
        fold.Add(world.PlayerFloor);
        fold.Add(settings.Key);
        fold.Add(settings.RotWarnHours);
        fold.Add(settings.IsKeepingRobotsStocked);
        fold.AddStock(world.Owned);
        fold.AddNames(world.AreaNames);
        fold.Add(world.Pots.Count);

        for (var i = 0; i < world.Pots.Count; i++)
        {
            var pot = world.Pots[i];
            fold.AddPot(pot);
            fold.Add(pot.IsPowered);
            // Values are folded as shown, not raw. Progress or hours moving below the shown
            // precision leave the key unchanged and cause no redraw.
            fold.Add(FarmView.PercentShown(pot.Progress));
            // Hours count only in the state that displays them. In any other state they are null,
            // which folds as long.MinValue.
            fold.Add(pot.State == PotState.Growing && pot.HoursToRipe is { } toRipe
                ? FarmView.HoursShown(toRipe)
                : null);
            fold.Add(pot.State == PotState.Ripe && pot.HoursToRot is { } toRot
                ? FarmView.HoursShown(toRot)
                : null);
            fold.Add(FarmView.IsRottingSoon(pot, settings.RotWarnHours));
        }

        fold.Add(world.Robots.Count);

        for (var i = 0; i < world.Robots.Count; i++)
        {
            var robot = world.Robots[i];
            fold.Add(robot.Id);
            fold.Add(robot.Name);
            fold.Add(robot.Floor);
            fold.Add(FarmView.BatteryShown(robot));
            fold.Add(robot.IsOn);
            fold.Add(robot.Tiers.Count);

            for (var t = 0; t < robot.Tiers.Count; t++)
            {
                var tier = robot.Tiers[t];
                fold.Add(tier.Capacity);
                fold.Add(tier.SeedId);
                fold.Add(tier.FertId);
                // long.MinValue stands for no filled map or no entry for this tier, so it differs
                // from a count of zero.
                fold.Add(filled is not null && filled.TryGetValue((robot.Id, t), out var noted) ? noted : long.MinValue);
            }
        }

        return fold.Value;
    }
}
