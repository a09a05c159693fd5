using FarmHub.Core;
using Xunit;
using static FarmHub.Tests.Core.W;

namespace FarmHub.Tests.Core;

public class FarmRunTests
{
    /// <summary>Answers the set read, records every act, and takes an act when Takes says so.</summary>
    sealed class Game(FarmRead? read) : IFarmGame
    {
        /// <summary>
        /// Read returns whatever this holds, so a test can reassign it between calls to change the
        /// farm the next pass sees.
        /// </summary>
        public FarmRead? Answer = read;
        /// <summary>
        /// Takes receives the same string that is recorded, so a test can refuse a single pot by
        /// matching a prefix such as "plant 3".
        /// </summary>
        public Func<string, bool> Takes = _ => true;
        public bool TendsAll = true;
        /// <summary>
        /// Every attempted act is appended in call order, refused ones included, so assertions
        /// compare the exact sequence sent to the game.
        /// </summary>
        public readonly List<string> Calls = [];

        public Game(FarmWorld world) : this(new FarmRead.Ready(world)) { }
        public FarmRead? Read() => Answer;
        /// <summary>
        /// An act is recorded as "plant {pot} {plant}x{count} seed {seed} fert {fert}", for example
        /// "plant 1 100x4 seed 11 fert 51" for four carrot seeds with Dung.
        /// </summary>
        public bool Plant(long potId, int plantId, int seedCount, int seedItemId, int fertId) =>
            Did($"plant {potId} {plantId}x{seedCount} seed {seedItemId} fert {fertId}");
        public bool Fertilize(long potId, int fertId) => Did($"fert {potId} {fertId}");
        public bool Tend(long potId, TendAction action) => Did($"tend {potId} {action}");
        /// <summary>What Read answers once the game has taken TendAll, if tending changes the farm.</summary>
        public FarmRead? Tended;
        /// <summary>
        /// The farm changes only when TendAll succeeds: Answer becomes Tended, or stays as it was
        /// if Tended is null, so a refused TendAll leaves the earlier read in place.
        /// </summary>
        public bool TendAll() { Calls.Add("tendall"); if (TendsAll) Answer = Tended ?? Answer; return TendsAll; }
        public bool SetRobotTier(long robotId, int tier, int seedId, int fertId) => Did($"tier {robotId}/{tier} {seedId} {fertId}");
        /// <summary>
        /// The act is recorded before Takes is asked, which is why the tests' "takes ? 0 : 1" call
        /// counts see refused acts but nothing that stopped earlier.
        /// </summary>
        bool Did(string call) { Calls.Add(call); return Takes(call); }
    }

    /// <summary>
    /// Main is shared by every test, and variants are made with "with", so no test changes it.
    /// </summary>
    static readonly PresetBook Main = Book(Preset());

    [Fact]
    public void PlantOne_PlantsThePresetsPick()
    {
        var game = new Game(World([Pot(1)], Plenty));

        Assert.Equal(new FarmOutcome.PlantedOne("Small pot", "Carrot"), FarmRun.Plant(game, Main, [1]));
        // Exactly one act goes out, carrying the preset's pick: plant 100, four seeds of item 11,
        // and fertilizer 51.
        Assert.Equal(["plant 1 100x4 seed 11 fert 51"], game.Calls);
    }

    /// <summary>
    /// Each row gives the pot, the id asked for, the book, whether the game accepts acts, and the
    /// expected outcome. The rows cover a growing pot, a pending pot, no preset, a preset whose
    /// only seed does not fit a small pot, a refusal, an unknown id, and an unknown pot kind.
    /// </summary>
    public static TheoryData<Pot, long, PresetBook, bool, FarmOutcome> NotPlanted => new()
    {
        { Pot(1, PotState.Growing), 1, Main, true, new FarmOutcome.NotEmpty("Small pot") },
        { Pot(1, pending: true), 1, Main, true, new FarmOutcome.NotEmpty("Small pot") },
        { Pot(1), 1, Main with { Uses = Map() }, true, new FarmOutcome.NoPreset("Small pot") },
        { Pot(1), 1, Book(Preset(small: [S(PumpkinSeed)])), true, new FarmOutcome.NoSeedFor("Small pot", "Main") },
        { Pot(1), 1, Main, false, new FarmOutcome.Refused("Small pot") },
        { Pot(1), 9, Main, true, new FarmOutcome.Gone() },
        { Pot(1, kind: 9), 1, Main, true, new FarmOutcome.Gone() },
    };

    [Theory, MemberData(nameof(NotPlanted))]
    public void PlantOne_SaysWhyNot(Pot pot, long asked, PresetBook book, bool takes, FarmOutcome expected)
    {
        var game = new Game(World([pot], Plenty)) { Takes = _ => takes };

        Assert.Equal(expected, FarmRun.Plant(game, book, [asked]));
        // Only a refusal reaches the game, because every other reason is found before any act is
        // sent, so those rows record no calls.
        Assert.Equal(takes ? 0 : 1, game.Calls.Count);
    }

    [Theory]
    [InlineData(true, 2, 0)]
    [InlineData(false, 1, 1)]
    public void PlantMany_GoesFloorFirstWithoutSpendingOneStockTwice(bool takesPot3, int planted, int refused)
    {
        var pots = new[] { Pot(1), Pot(2, floor: 2), Pot(3, floor: 2), Pot(4, PotState.Growing) };
        // Eight carrot seeds cover exactly two small pots of four. When takesPot3 is false, Takes
        // refuses only pot 3's act.
        var game = new Game(World(pots, [(CarrotSeed, 8)], floor: 2)) { Takes = call => takesPot3 || !call.StartsWith("plant 3") };

        // Pots 2 and 3 on floor 2 go first and take all eight carrots, so pot 1 comes up short
        // either way. When pot 3 is refused, its seeds are not handed back to pot 1, which is why
        // planted drops to 1 while short stays 1.
        Assert.Equal(new FarmOutcome.Planted(planted, 1, refused), FarmRun.Plant(game, Book(Preset(small: [S(CarrotSeed)])), null));
        // The call list is the same in both cases. Pot 1 never reaches the game, growing pot 4 is
        // skipped, and fert is 0 because the world holds no fertilizer.
        Assert.Equal(["plant 2 100x4 seed 11 fert 0", "plant 3 100x4 seed 11 fert 0"], game.Calls);
    }

    [Fact]
    public void PlantMany_OnlyTheChosenPots()
    {
        var game = new Game(World([Pot(1), Pot(2), Pot(3)], Plenty));

        // The ids are given as [3, 1] but the acts go to 1 and then 3, so the chosen list filters
        // pots without setting their order.
        Assert.Equal(new FarmOutcome.Planted(2, 0, 0), FarmRun.Plant(game, Main, [3, 1]));
        Assert.Equal(["plant 1", "plant 3"], game.Calls.Select(call => call[..7]));
        // An empty list means no pots at all, unlike null, which means every pot, so the result is
        // NothingToPlant instead of a zero count.
        Assert.Equal(new FarmOutcome.NothingToPlant(), FarmRun.Plant(game, Main, []));
    }

    [Fact]
    public void Fertilize_CountsFedShortAndRefusedPots()
    {
        var pots = new[] { Pot(1, PotState.Growing), Pot(2, PotState.Growing, fert: Ash), Pot(3, PotState.Growing),
                           Pot(5, PotState.Growing), Pot(6) };
        // Only pot 3's act is refused. The eight Dung are the only fertilizer in stock.
        var game = new Game(World(pots, [(Dung, 8)])) { Takes = call => call != "fert 3 51" };
        var book = Book(Preset(ferts: [Dung]));

        // Fertilizing counts fed, short and refused pots. Pots 1 and 3 reserve all eight Dung, so
        // pot 5 is short and never called. Pot 3's refused share is not freed for it, while pot 2,
        // which already has fertilizer, and empty pot 6 are skipped.
        Assert.Equal(new FarmOutcome.Fertilizing(1, 1, 1), FarmRun.Fertilize(game, book, null));
        Assert.Equal(["fert 1 51", "fert 3 51"], game.Calls);
        // A new pass starts with nothing reserved, so pot 5 alone now gets the Dung.
        Assert.Equal(new FarmOutcome.Fertilizing(1, 0, 0), FarmRun.Fertilize(game, book, [5]));
        // Neither chosen pot qualifies: pot 2 is already fertilized and pot 6 is empty.
        Assert.Equal(new FarmOutcome.NothingToFertilize(), FarmRun.Fertilize(game, book, [2, 6]));
    }

    [Theory]
    [InlineData(PotState.Ripe, Problems.Pests, TendAction.Harvest)]
    [InlineData(PotState.Withered, Problems.Pests, TendAction.Clear)]
    [InlineData(PotState.Poor, Problems.Pests, TendAction.Uproot)]
    [InlineData(PotState.Growing, Problems.Pests | Problems.Weeds | Problems.Dry, TendAction.Pests)]
    [InlineData(PotState.Growing, Problems.Weeds | Problems.Dry, TendAction.Weeds)]
    [InlineData(PotState.Growing, Problems.Dry | Problems.NeedsFeed, TendAction.Water)]
    [InlineData(PotState.Growing, Problems.NeedsFeed | Problems.TooDark, null)]
    public void NeededChore_StateFirstThenPestsWeedsWater(PotState state, Problems problems, TendAction? expected)
    {
        Assert.Equal(expected, FarmRun.NeededChore(Pot(1, state, problems: problems)));
    }

    [Fact]
    public void Tend_DoesTheChoreOrSaysWhyNot()
    {
        var game = new Game(World([Pot(1, PotState.Ripe), Pot(2, PotState.Growing)]));

        // A ripe pot gets Harvest. A growing pot with no problems gives NothingToTend, and an
        // unknown id gives Gone, and neither sends an act.
        Assert.Equal(new FarmOutcome.Tending("Small pot", TendAction.Harvest), FarmRun.Tend(game, 1));
        Assert.Equal(new FarmOutcome.NothingToTend("Small pot"), FarmRun.Tend(game, 2));
        Assert.Equal(new FarmOutcome.Gone(), FarmRun.Tend(game, 9));
        game.Takes = _ => false;
        Assert.Equal(new FarmOutcome.Refused("Small pot"), FarmRun.Tend(game, 1));
        // The second "tend 1 Harvest" is the refused attempt, which is still recorded.
        Assert.Equal(["tend 1 Harvest", "tend 1 Harvest"], game.Calls);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TendAll_TendsThenPlantsAndFertilizes(bool tendsAll)
    {
        // Tending empties the ripe pot 3, which the backfill then plants too.
        var game = new Game(World([Pot(1), Pot(2, PotState.Growing), Pot(3, PotState.Ripe)], Plenty))
        {
            // When TendAll is refused, Answer keeps the first world, so pot 3 stays ripe and is
            // not planted.
            TendsAll = tendsAll,
            Tended = new FarmRead.Ready(World([Pot(1), Pot(2, PotState.Growing), Pot(3)], Plenty)),
        };

        // TendedAll holds whether TendAll was taken, how many pots were planted and how many were
        // fertilized. Pot 3 adds to the plantings only when tending emptied it, while growing pot
        // 2 is fertilized in both cases.
        Assert.Equal(new FarmOutcome.TendedAll(tendsAll, tendsAll ? 2 : 1, 1), FarmRun.TendAll(game, Main));
        // The order is fixed: tendall first, then all plantings, then fertilizing, and each step
        // works on the world read after the one before it.
        Assert.Equal(tendsAll
            ? ["tendall", "plant 1 100x4 seed 11 fert 51", "plant 3 100x4 seed 11 fert 51", "fert 2 51"]
            : ["tendall", "plant 1 100x4 seed 11 fert 51", "fert 2 51"], game.Calls);
    }

    /// <summary>
    /// Robot 7 has two tiers: an empty tier of capacity 4 and a capacity-10 tier holding beans. It
    /// is used by both robot tests below.
    /// </summary>
    static FarmWorld RobotWorld => World([], Plenty, [Robot(7, new RobotTier(4, 0, 0), new RobotTier(10, BeanSeed, 0))]);

    [Fact]
    public void SetRobotTier_SetsAndNotesThePick()
    {
        var game = new Game(RobotWorld);
        // The filled map records, per robot and tier, which seed the code last filled that tier
        // with. Here tier 1 starts out noted as filled with beans.
        var filled = new Dictionary<(long Robot, int Tier), int> { [(7, 1)] = BeanSeed };

        Assert.Equal(new FarmOutcome.RobotTierSet("Robot 7"), FarmRun.SetRobotTier(game, 7, 0, CarrotSeed, Dung, filled));
        Assert.Equal(new FarmOutcome.RobotTierSet("Robot 7"), FarmRun.SetRobotTier(game, 7, 1, 0, 0, filled));
        Assert.Equal(["tier 7/0 11 51", "tier 7/1 0 0"], game.Calls);
        // Setting tier 0 by hand notes it as PlayerPicked. Setting tier 1 to seed 0 removes its
        // old bean note and adds none, leaving only tier 0.
        Assert.Equal(new Dictionary<(long, int), int> { [(7, 0)] = Picks.PlayerPicked }, filled);
    }

    [Theory]
    [InlineData(7, 0, PumpkinSeed, true, false)]   // size 5 does not fit capacity 4: never sent
    [InlineData(7, 2, CarrotSeed, true, false)]    // no such tier
    [InlineData(7, 0, CarrotSeed, false, false)]   // the game refuses
    [InlineData(8, 0, CarrotSeed, true, true)]     // no such robot
    public void SetRobotTier_RefusesWithoutNoting(long robot, int tier, int seed, bool takes, bool gone)
    {
        var game = new Game(RobotWorld) { Takes = _ => takes };
        var filled = new Dictionary<(long Robot, int Tier), int>();

        var outcome = FarmRun.SetRobotTier(game, robot, tier, seed, 0, filled);

        Assert.Equal(gone ? new FarmOutcome.RobotGone() : new FarmOutcome.Refused("Robot 7"), outcome);
        // Only the refusal row sends an act, and none of the rows writes to filled.
        Assert.Equal(takes ? 0 : 1, game.Calls.Count);
        Assert.Empty(filled);
    }

    [Theory]
    [InlineData(true)]    // the game refuses the seed
    [InlineData(false)]   // no seed in stock
    public void Auto_DoesNotRetryAFailedPotForSixtySeconds(bool refused)
    {
        var book = Book(Preset(auto: true));
        var retry = new Dictionary<long, float>();
        // Either the game refuses with seeds in stock, or it would accept but the stock is empty.
        // Both cases leave pot 1 unplanted.
        var game = new Game(World([Pot(1)], refused ? Plenty : [])) { Takes = _ => !refused };

        Assert.Equal(new FarmOutcome.AutoDone(0, 0), FarmRun.Auto(game, book, 10, retry, false));
        // The failed pot is parked until the clock passes 10 + 60 = 70.
        Assert.Equal(70f, retry[1]);

        game.Answer = new FarmRead.Ready(World([Pot(1)], Plenty));
        game.Takes = _ => true;
        game.Calls.Clear();
        // At 69.9 the pot is still parked, so nothing is sent even though stock and acceptance are
        // now in place.
        Assert.Equal(new FarmOutcome.AutoDone(0, 0), FarmRun.Auto(game, book, 69.9f, retry, false));
        Assert.Empty(game.Calls);
        // At exactly 70 the pot is due again and is planted, so the wait ends at or after the
        // stored time.
        Assert.Equal(new FarmOutcome.AutoDone(1, 0), FarmRun.Auto(game, book, 70, retry, false));
        Assert.Single(game.Calls);
    }

    [Fact]
    public void Auto_LeavesPotsWhosePresetDoesNotAutoReplant()
    {
        var game = new Game(World([Pot(1)], Plenty));

        // Main's preset does not auto-replant, so the empty pot is left alone even with stock
        // available.
        Assert.Equal(new FarmOutcome.AutoDone(0, 0), FarmRun.Auto(game, Main, 0, new Dictionary<long, float>(), true));
        Assert.Empty(game.Calls);
    }

    [Theory]
    [InlineData(false, true, 1, 1)]   // fills only: one tier refilled, one emptied
    [InlineData(true, true, 2, 1)]    // keeping stocked also switches the picked tier
    [InlineData(true, false, 0, 0)]   // what the game refuses is not counted
    public void Auto_FillsFollowingTiersAndSwitchesWhenKeepingStocked(bool keeping, bool takes, int switched, int emptied)
    {
        var robot = Robot(7,
            new RobotTier(4, 0, 0),            // empty: filled with carrot
            new RobotTier(10, BeanSeed, 0),    // follows, no bean left: emptied
            new RobotTier(4, BeanSeed, 0));    // the player's pick, no bean left: switched
        // The world has 99 carrots and one Dung but no beans. Takes decides whether the robot acts
        // are accepted.
        var game = new Game(World([], [(CarrotSeed, 99), (Dung, 1)], [robot])) { Takes = _ => takes };
        // Tier 1 is noted as filled with beans, so it follows its size. Tier 2 is marked as the
        // player's pick.
        var filled = new Dictionary<(long Robot, int Tier), int> { [(7, 1)] = BeanSeed, [(7, 2)] = Picks.PlayerPicked };

        var outcome = FarmRun.Auto(game, Main, 0, new Dictionary<long, float>(), keeping, filled);

        // AutoDone counts planted pots, switched tiers and emptied tiers. Refilling tier 0 counts
        // as a switch, and keeping stocked adds tier 2's switch, giving 2.
        Assert.Equal(new FarmOutcome.AutoDone(0, switched, emptied), outcome);
        // After accepted acts, tier 0 is noted as carrot, tier 1's note is gone because it was
        // emptied, and tier 2 keeps its player mark even though its seed changed.
        if (takes) Assert.Equal(new Dictionary<(long, int), int> { [(7, 0)] = CarrotSeed, [(7, 2)] = Picks.PlayerPicked }, filled);
    }

    [Theory]
    [InlineData("saving")]
    [InlineData(null)]
    public void EveryPress_SaysWhyTheFarmCannotBeRead(string? reason)
    {
        // A null reason stands for no game at all, and any other value for a game that cannot be
        // read yet.
        var game = new Game(reason is null ? new FarmRead.NoGame() : new FarmRead.NotReady(reason));
        FarmOutcome expected = reason is null ? new FarmOutcome.NoGame() : new FarmOutcome.NotReady(reason);

        Assert.All(new[]
        {
            FarmRun.Plant(game, Main, null), FarmRun.Plant(game, Main, [1]), FarmRun.Fertilize(game, Main, null),
            FarmRun.Tend(game, 1), FarmRun.TendAll(game, Main), FarmRun.FromPresets(game, Main),
            FarmRun.SetRobotTier(game, 7, 0, 0, 0), FarmRun.Auto(game, Main, 0, new Dictionary<long, float>(), true),
        }, outcome => Assert.Equal(expected, outcome));
        // Every entry point stops at the failed read, so no act is ever sent.
        Assert.Empty(game.Calls);
    }
}
