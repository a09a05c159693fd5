/*
 * Every public action here goes through WithWorld, which reads the game once and runs the action
 * only on a ready world; otherwise it returns a not-ready or no-game outcome instead. Planting and
 * fertilizing walk the pots with the player's floor first, and keep a tally for the press that is
 * handed to Picks so a batch is picked against what earlier pots took. TendAll and FromPresets are
 * built from Plant and Fertilize, which each read the game again, so a later step sees what an
 * earlier one changed. Auto adds robot tier fills and switches to replanting, with a per-pot retry
 * time the caller keeps between passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FarmHub.Core;

/// <summary>
/// One keypress of the hub — read the farm, decide with <see cref="Picks"/>, act on the game.
/// </summary>
/// <remarks>
/// Everything here is the same whether called from the panel's buttons or the automation.
/// The automation is simply these runs repeated until one reaches nothing to do; no separate
/// code exists for it. Each one reads fresh state, because every act changes what is true.
///
/// Returns an outcome rather than saying anything — the log position decides how it reads.
/// </remarks>
public static class FarmRun
{
    /// <summary>Seconds a body that refused a seed waits before the next attempt.</summary>
    /// <remarks>
    /// Long enough never to be retried while the auto loop is running, since a pass is every
    /// five seconds. Manual runs ignore this entirely, so you can still plant the same pot twice
    /// in a minute.
    /// </remarks>
    private const float RetrySeconds = 60f;

    /// <summary>
    /// Plant where empty, on every robot's floor.
    /// </summary>
    /// <param name="onlyPots">Just these pots, for clicking one row; null for every empty
    ///   pot everywhere. An empty collection means none.</param>
    public static FarmOutcome Plant(IFarmGame game, PresetBook book, IReadOnlyCollection<long>? onlyPots)
    {
        return WithWorld(game, world =>
        {
            // Naming the pot is the point of planting a single one.
            if (onlyPots is { Count: 1 })
            {
                return PlantOne(game, book, world, onlyPots.First());
            }

            // Zero pots or two or more land here. With an empty collection, Contains is false for
            // every pot, so the result is NothingToPlant. No failure callback is passed, so manual
            // planting never sets a retry time.
            return PlantWhere(
                game,
                book,
                world,
                pot => onlyPots is null || onlyPots.Contains(pot.Id));
        });
    }

    /// <summary>
    /// Fertilize what is growing and still unfertilized, on every robot's floor.
    /// </summary>
    /// <param name="onlyPots">Just these pots, or null for all of them.</param>
    /// <remarks>
    /// A pot whose preset names no fertilizer, or whose pick comes to nothing, is left alone,
    /// and the outcome says how many.
    /// </remarks>
    public static FarmOutcome Fertilize(IFarmGame game, PresetBook book, IReadOnlyCollection<long>? onlyPots)
    {
        return WithWorld(game, world =>
        {
            // What this press has decided to put in so far, so a later pot in the batch
            // is picked against what the earlier ones already took.
            var pending = new Dictionary<int, int>();
            // Three separate tallies: accepted by the game, no fertilizer picked, and refused by
            // the game. A pot skipped by the filters below counts in none of them.
            var fertilized = 0;
            var noFert = 0;
            var failed = 0;

            foreach (var pot in FloorFirst(world))
            {
                // The filters run cheapest first: eligibility, then the caller's selection, then
                // whether the pot's kind is in the catalog. An unknown kind is skipped silently,
                // not counted as noFert.
                if (!CanFertilize(pot))
                {
                    continue;
                }

                if (onlyPots is not null && !onlyPots.Contains(pot.Id))
                {
                    continue;
                }

                if (!world.Catalog.Kinds.TryGetValue(pot.KindId, out var kind))
                {
                    continue;
                }

                // No preset means nothing to put in — that pot is left alone.
                var preset = book.PresetFor(world.SaveKey, pot);
                // A missing preset and a pick of 0 end the same way, as noFert.
                var fertId = preset is null ? 0 : Picks.Fertilizer(pot.PlantId, kind.Capacity, preset, world, pending);

                if (fertId == 0)
                {
                    noFert++;
                    continue;
                }

                if (game.Fertilize(pot.Id, fertId))
                {
                    fertilized++;
                }
                else
                {
                    failed++;
                }
            }

            // Only when every pot was filtered out. With one pot that had no fertilizer it is
            // still Fertilizing(0, 1, 0), so the message can say why.
            if (fertilized + noFert + failed == 0)
            {
                return new FarmOutcome.NothingToFertilize();
            }

            return new FarmOutcome.Fertilizing(fertilized, noFert, failed);
        });
    }

    /// <summary>
    /// Carry out the single chore a body is asking for.
    /// </summary>
    public static FarmOutcome Tend(IFarmGame game, long potId)
    {
        return WithWorld(game, world =>
        {
            // Looked up in this fresh read, so a pot that has gone since the panel drew it gives
            // Gone rather than a call to the game.
            var pot = world.Pots.FirstOrDefault(found => found.Id == potId);
            if (pot is null)
            {
                return new FarmOutcome.Gone();
            }

            // The kind name is read before anything is decided, because every outcome below names
            // it.
            var kindName = world.Catalog.KindName(pot.KindId);

            // Asked from the same flags the gauge draws, so a body is only asked for what it has
            // shown.
            var action = NeededChore(pot);
            if (action is null)
            {
                return new FarmOutcome.NothingToTend(kindName);
            }
            // The game is asked for one chore only; a refusal is reported with the kind name, and
            // the next press reads afresh.
            if (!game.Tend(pot.Id, action.Value))
            {
                return new FarmOutcome.Refused(kindName);
            }

            return new FarmOutcome.Tending(kindName, action.Value);
        });
    }

    /// <summary>
    /// Clear every chore the robots cannot do themselves, then backfill empty pots on each
    /// robot's own preset and floor.
    ///
    /// The two are one because tending finishes pots: what it leaves behind is what the
    /// backfill plants.
    /// </summary>
    /// <remarks>
    /// The backfill is the same pass the automation runs, and it also fertilises a pot its
    /// backfill just planted — one pass, the same picks.
    /// </remarks>
    public static FarmOutcome TendAll(IFarmGame game, PresetBook book)
    {
        return WithWorld(game, world =>
        {
            // The game tends first, then Plant and Fertilize each read the game again through
            // WithWorld, so pots cleared by tending are seen as empty. The outer world only gates
            // the whole press on the game being ready.
            var tended = game.TendAll();
            // Plant with null goes through PlantWhere without IsAutoReplanted or retry times, so
            // every plantable pot with a preset is tried.
            var planted = Plant(game, book, null);
            var fertilized = Fertilize(game, book, null);
            // Any outcome other than Planted or Fertilizing, such as NothingToPlant or a NotReady
            // from a later read, counts as 0.
            return new FarmOutcome.TendedAll(
                tended,
                planted is FarmOutcome.Planted planting ? planting.Count : 0,
                fertilized is FarmOutcome.Fertilizing fertilizing ? fertilizing.Count : 0);
        });
    }

    /// <summary>
    /// The backfill on its own — what <see cref="TendAll"/> does after it tends, for the press
    /// with nothing left to tend.
    /// </summary>
    public static FarmOutcome FromPresets(IFarmGame game, PresetBook book)
    {
        return WithWorld(game, world =>
        {
            // Planting uses this press's snapshot, but Fertilize reads again, so it can act on
            // pots planted a moment ago once the game reports them growing.
            var planted = PlantWhere(game, book, world, _ => true);
            var fertilized = Fertilize(game, book, null);
            return new FarmOutcome.FromPresets(
                planted is FarmOutcome.Planted planting ? planting.Count : 0,
                fertilized is FarmOutcome.Fertilizing fertilizing ? fertilizing.Count : 0);
        });
    }

    /// <summary>Tell a robot what one of its tiers should grow next, picked in the panel.</summary>
    /// <remarks>
    /// After the game confirms, <paramref name="filled"/> records the tier as set so a later
    /// pass knows it was picked here; a refusal lands in the square like any other.
    /// </remarks>
    public static FarmOutcome SetRobotTier(
        IFarmGame game,
        long robotId,
        int tier,
        int seedId,
        int fertId,
        Dictionary<(long Robot, int Tier), int>? filled = null)
    {
        return WithWorld(game, world =>
        {
            // A robot missing from this read gives RobotGone, without a call to the game.
            var robot = world.Robots.FirstOrDefault(found => found.Id == robotId);
            if (robot is null)
            {
                return new FarmOutcome.RobotGone();
            }

            // The game sets whatever it is handed, so a seed the tier's capacity does not take
            // is refused here.
            var fits = tier < robot.Tiers.Count &&
                       (seedId == 0 || world.Catalog.CropOf(seedId) is { } crop && Picks.Fits(crop, robot.Tiers[tier].Capacity));

            // Fits is false when the tier index is past the robot's tiers, or the seed has no crop
            // or does not fit the tier's capacity; seed 0 empties the tier and always fits.
            // Short-circuiting means the game is only called when it fits.
            if (!fits || !game.SetRobotTier(robot.Id, tier, seedId, fertId))
            {
                return new FarmOutcome.Refused(robot.Name);
            }

            // Emptying removes the memory entry, the same convention SetFilledTier keeps: key
            // absent means emptied.
            if (seedId == 0)
            {
                filled?.Remove((robot.Id, tier));
            }
            else if (filled is not null)
            {
                // Sentinel: it is the landing of a pick, there is no reading of what the tier
                // held before it to be exact about.
                filled[(robot.Id, tier)] = -1;
            }

            return new FarmOutcome.RobotTierSet(robot.Name);
        });
    }

    /// <summary>
    /// One pass of the automation, whether or not there is anything for it to do.
    /// </summary>
    /// <param name="retryAt">
    /// When a body refused or had no seed to plant, the time it next may be retried; without
    /// this a pot would be asked on every single pass.
    /// <paramref name="isKeepingRobotsStocked"/> is the hub's own setting for whether to switch
    /// robot tiers; refilling them is always done. <paramref name="filled"/> is the hub's
    /// memory of what it set.
    /// </param>
    public static FarmOutcome Auto(IFarmGame game, PresetBook book, float now, IDictionary<long, float> retryAt, bool isKeepingRobotsStocked, Dictionary<(long Robot, int Tier), int>? filled = null)
    {
        return WithWorld(game, world =>
        {
            // This pass's own memory when the caller keeps none — the game is asked again next
            // pass, so nothing is lost for it.
            filled ??= new Dictionary<(long Robot, int Tier), int>();

            // NoteFollowing sees the memory before fills and switches are worked out from it. All
            // three work from this one read, before the game is told anything.
            Picks.NoteFollowing(world, book, filled);

            var fills = Picks.RobotFills(world, book, filled);

            // With stocking off, only fills are applied; tiers are never switched to another seed.
            var switches = !isKeepingRobotsStocked ? Array.Empty<TierSwitch>() : Picks.RobotSwitches(world, book, filled);

            // A pot is tried only when its preset auto-replants and its retry time has passed. A
            // failed pot waits RetrySeconds: with now = 100 it is skipped until 160, so the passes
            // at 105 to 155 leave it alone. A success leaves the old entry, which is already in
            // the past.
            var planted = PlantWhere(game, book, world, pot => IsAutoReplanted(world, book, pot, now, retryAt), failed => retryAt[failed] = now + RetrySeconds);

            // Only once the game has the tier — a seed it would not take is left, and without
            // counting it.
            var filling = fills.Where(fill => SetFilledTier(game, fill, filled)).ToList();
            // ToList makes every fill's game call happen exactly once, before counting. Say 3
            // fills are accepted, one of them empty, and 1 of 2 switches is accepted: emptiedCount
            // is 1 and switched is (3 − 1) + 1 = 3.
            var emptiedCount = filling.Count(fill => fill.SeedId == 0);
            // Switches are sent to the game while they are counted, after the fills. Unlike fills,
            // an accepted switch is not written to filled.
            var switched = (filling.Count - emptiedCount) + switches.Count(change => game.SetRobotTier(change.RobotId, change.Tier, change.SeedId, change.FertId));

            return new FarmOutcome.AutoDone(planted is FarmOutcome.Planted planting ? planting.Count : 0, switched, emptiedCount);
        });
    }

    /// <summary>Remember what the game was just told of, for the next pass's reading; reports whether it was said.</summary>
    /// <remarks>
    /// Key absent is a tier that was emptied; otherwise the value is the seed it was set to.
    /// </remarks>
    private static bool SetFilledTier(IFarmGame game, TierSwitch fill, Dictionary<(long Robot, int Tier), int> filled)
    {
        // The memory changes only once the game has accepted, so a refused fill leaves it as the
        // pass found it.
        if (!game.SetRobotTier(fill.RobotId, fill.Tier, fill.SeedId, fill.FertId))
        {
            return false;
        }

        if (fill.SeedId == 0)
        {
            filled.Remove((fill.RobotId, fill.Tier));
        }
        else
        {
            // The real seed id is stored here, unlike the −1 that SetRobotTier leaves for a pick
            // made in the panel.
            filled[(fill.RobotId, fill.Tier)] = fill.SeedId;
        }

        return true;
    }

    /// <summary>
    /// Whether any preset asks for anything the automation can act on.
    /// </summary>
    /// <remarks>
    /// Separate from whether there is work: the loop must keep pressing when a crop has
    /// just finished or a pot has come up, or nothing would ever start the next batch.
    /// </remarks>
    public static bool HasAutoReplant(PresetBook book)
    {
        // True as soon as one preset auto-replants, whether or not any pot is waiting, so the loop
        // keeps running between batches.
        return book.Presets.Any(replant => replant.AutoReplant);
    }

    /// <summary>
    /// Whether any pot or robot tier is waiting on the automation right now.
    /// </summary>
    /// <remarks>
    /// The same test <see cref="Auto"/> runs, cooldowns included, without choosing a seed
    /// or spending money.
    /// </remarks>
    public static bool HasAutoWork(FarmWorld world, PresetBook book, float now, IDictionary<long, float> retryAt, bool isKeepingRobotsStocked, Dictionary<(long Robot, int Tier), int>? filled = null)
    {
        // The same filters as PlantWhere and Auto's test, without Picks.Seed. A pot with nothing
        // to plant therefore counts as work until a pass of Auto has set its retry time.
        foreach (var pot in world.Pots)
        {
            if (!CanPlant(pot) || !world.Catalog.Kinds.ContainsKey(pot.KindId))
            {
                continue;
            }

            if (IsAutoReplanted(world, book, pot, now, retryAt))
            {
                return true;
            }
        }

        filled ??= new();

        // The switches are worked out only when there are no fills and stocking is on.
        return Picks.RobotFills(world, book, filled).Count > 0 || (isKeepingRobotsStocked && Picks.RobotSwitches(world, book, filled).Count > 0);
    }

    private static bool IsAutoReplanted(FarmWorld world, PresetBook book, Pot pot, float now, IDictionary<long, float> retryAt)
    {
        // A null preset compares as false. A pot with no retry entry is due at once, and one is
        // due again when now equals its time: with next = 160, now = 160 passes.
        return book.PresetFor(world.SaveKey, pot)?.AutoReplant == true
               && (!retryAt.TryGetValue(pot.Id, out var next) || now >= next);
    }

    /// <summary>A body's most pressing chore, if it has one.</summary>
    /// <remarks>
    /// A ripe, withered or poor pot is handled first; otherwise pests come before weeds,
    /// and weeds before water.
    /// </remarks>
    public static TendAction? NeededChore(Pot pot)
    {
        // The pot's state decides first, so a ripe pot that also has pests is harvested. Only a
        // pot in another state falls through to the problem flags.
        TendAction? chore = pot.State switch
        {
            PotState.Ripe => TendAction.Harvest,
            PotState.Withered => TendAction.Clear,
            PotState.Poor => TendAction.Uproot,
            _ => null
        };

        if (chore is not null)
        {
            return chore;
        }

        // The flags are checked one at a time in a fixed order, so a pot with both Weeds and Dry
        // gets Weeds and waits for a later press to be watered.
        if (pot.Problems.HasFlag(Problems.Pests))
        {
            return TendAction.Pests;
        }

        if (pot.Problems.HasFlag(Problems.Weeds))
        {
            return TendAction.Weeds;
        }

        if (pot.Problems.HasFlag(Problems.Dry))
        {
            return TendAction.Water;
        }

        return null;
    }

    /// <summary>
    /// Whether a pot is empty and has nothing in flight — the only state it can be planted in.
    /// </summary>
    public static bool CanPlant(Pot pot)
    {
        // A nonzero RobotId is never planted by the hub, nor is a pot with something pending.
        return pot.State == PotState.Empty && !pot.IsPending && pot.RobotId == 0;
    }

    /// <summary>
    /// Whether a pot is growing, unfertilized and not busy — the only state it can be
    /// fertilized in.
    /// </summary>
    public static bool CanFertilize(Pot pot)
    {
        // Unlike CanPlant, RobotId is not checked, so a growing robot pot can still be fertilized.
        return pot.State == PotState.Growing && pot.FertId == 0 && !pot.IsPending;
    }

    /// <summary>Ordered so the floor being played on comes first.</summary>
    public static IEnumerable<Pot> FloorFirst(FarmWorld world)
    {
        // The player's floor gets key 0 and the rest get 1, then floor number, then id, so the
        // order is the same every time. With the player on floor 2, floors 1, 2, 3 come out as 2,
        // 1, 3.
        return world.Pots
            .OrderBy(pot => pot.Floor != world.PlayerFloor ? 1 : 0)
            .ThenBy(pot => pot.Floor)
            .ThenBy(pot => pot.Id);
    }

    private static FarmOutcome PlantOne(IFarmGame game, PresetBook book, FarmWorld world, long potId)
    {
        var pot = world.Pots.FirstOrDefault(found => found.Id == potId);
        // An unknown kind gets the same Gone as a missing pot, because without the kind there is
        // no name to report.
        if (pot is null || !world.Catalog.Kinds.TryGetValue(pot.KindId, out var kind))
        {
            return new FarmOutcome.Gone();
        }

        var kindName = kind.Name;
        if (!CanPlant(pot))
        {
            return new FarmOutcome.NotEmpty(kindName);
        }

        var preset = book.PresetFor(world.SaveKey, pot);
        if (preset is null)
        {
            return new FarmOutcome.NoPreset(kindName);
        }

        // A fresh tally, since nothing else is planted in this press.
        var choice = Picks.Seed(pot, kind, preset, world, new Dictionary<int, int>());
        if (choice is null)
        {
            return new FarmOutcome.NoSeedFor(kindName, preset.Name);
        }

        if (!Plant(game, pot, choice))
        {
            return new FarmOutcome.Refused(kindName);
        }

        // The crop is named from the choice's PlantId, so the message shows what was actually
        // planted.
        return new FarmOutcome.PlantedOne(kindName, world.Catalog.CropName(choice.PlantId));
    }

    /// <summary>
    /// Plant every empty pot <paramref name="isWanted"/> accepts, each against its own
    /// <b>robot's</b> floor and preset.
    /// </summary>
    /// <param name="onFailed">Told of any pot that had no seed to plant or that the game
    ///   refused, so the auto loop can cool that pot off instead of retrying it every pass.
    ///   Nothing on a pot it planted, and nothing for the manual button either.</param>
    private static FarmOutcome PlantWhere(IFarmGame game, PresetBook book, FarmWorld world, Func<Pot, bool> isWanted, Action<long>? onFailed = null)
    {
        // Between the Plant calls below the game's view does not move, so each has to be told
        // what an earlier one took or the same seed is chosen twice against one stock of it.
        var taken = new Dictionary<int, int>();
        // The same three tallies as Fertilize, counted only for pots that pass the filters below.
        var planted = 0;
        var nothingToPlant = 0;
        var failed = 0;

        foreach (var pot in FloorFirst(world))
        {
            if (!CanPlant(pot))
            {
                continue;
            }

            // isWanted is called only for plantable pots of a known kind, so the auto test never
            // sees a pot that could not be planted anyway.
            if (!world.Catalog.Kinds.TryGetValue(pot.KindId, out var kind) || !isWanted(pot))
            {
                continue;
            }

            var preset = book.PresetFor(world.SaveKey, pot);
            var choice = preset is null ? null : Picks.Seed(pot, kind, preset, world, taken);

            // A missing preset and an empty pick are both counted as nothing to plant and are both
            // reported to onFailed.
            if (choice is null)
            {
                nothingToPlant++;
                onFailed?.Invoke(pot.Id);
                continue;
            }

            if (Plant(game, pot, choice))
            {
                planted++;
            }
            else
            {
                failed++;
                onFailed?.Invoke(pot.Id);
            }
        }

        // NothingToPlant only when no pot got past the filters; a pot with no seed still makes a
        // Planted outcome with count 0.
        if (planted + nothingToPlant + failed == 0)
        {
            return new FarmOutcome.NothingToPlant();
        }

        return new FarmOutcome.Planted(planted, nothingToPlant, failed);
    }

    private static bool Plant(IFarmGame game, Pot pot, PlantChoice choice)
    {
        // The fertilizer goes in with the seed, which is how a backfilled pot is fertilized in the
        // same pass.
        return game.Plant(pot.Id, choice.PlantId, choice.SeedCount, choice.SeedItemId, choice.FertId);
    }

    private static FarmOutcome WithWorld(IFarmGame game, Func<FarmWorld, FarmOutcome> press)
    {
        // One read per call. A FarmRead of any other kind throws InvalidOperationException instead
        // of being passed to press.
        return game.Read() switch
        {
            FarmRead.Ready ready => press(ready.World),
            FarmRead.NotReady notReady => new FarmOutcome.NotReady(notReady.Reason),
            FarmRead.NoGame => new FarmOutcome.NoGame(),
            _ => throw new InvalidOperationException("unknown farm read")
        };
    }
}
