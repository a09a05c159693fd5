/*
 * Checks Picks, the choosing logic behind planting, fertilizing and robot tiers. Seed walks a
 * preset's seed steps for the pot's kind and takes the first that fits, suits the crop and leaves
 * its keep reserve. Fertilizer walks an order built by FertilizerOrder. Both record what they take
 * in a shared reserved map, so later pots in one pass see less stock. The robot methods compare
 * tier seeds with the size's chosen seed and the filled notes, separating tiers that follow their
 * size from tiers the player picked.
 */
using FarmHub.Core;
using Xunit;
using static FarmHub.Tests.Core.W;

namespace FarmHub.Tests.Core;

public class PicksTests
{
    /// <summary>
    /// The Small kind has capacity 4, which sets both the seed counts and the fit checks below.
    /// </summary>
    static readonly PotKind SmallKind = Catalog.Kinds[Small];

    [Theory]
    [InlineData(CarrotSeed, 0, true, false, CarrotSeed, 4)]   // first in order wins; 4 / size 1
    [InlineData(PumpkinSeed, 0, true, false, BeanSeed, 2)]    // size 5 does not fit capacity 4
    [InlineData(99, 0, true, false, BeanSeed, 2)]             // seed with no crop
    [InlineData(CarrotSeed, 0, true, true, BeanSeed, 2)]      // unsuitable skipped
    [InlineData(CarrotSeed, 0, false, true, CarrotSeed, 4)]   // ...unless SkipUnsuitable is off
    [InlineData(CarrotSeed, 4, true, false, CarrotSeed, 4)]   // 8 - 4 leaves exactly the reserve
    [InlineData(CarrotSeed, 5, true, false, BeanSeed, 2)]     // 8 - 4 would break the reserve
    public void Seed_TakesTheFirstStepThatFitsSuitsAndKeepsItsReserve(int first, int keep, bool skip,
        bool unsuitable, int seed, int count)
    {
        var pot = unsuitable ? Pot(1, unsuitable: [Carrot]) : Pot(1);
        var preset = Preset(small: [S(first, keep), S(BeanSeed)], skip: skip);
        var world = World([pot], [(CarrotSeed, 8), (PumpkinSeed, 9), (BeanSeed, 9)]);

        // A fresh reserved map per row means each row starts from the full stock.
        var choice = Picks.Seed(pot, SmallKind, preset, world, new Dictionary<int, int>());

        Assert.Equal((seed, count), (choice!.SeedItemId, choice.SeedCount));
        // PlantId comes from the catalog entry of the chosen seed, not from the preset.
        Assert.Equal(Catalog.Seeds[seed].PlantId, choice.PlantId);
    }

    [Fact]
    public void Seed_SharesTheReservedMapSoLaterPotsSeeLessStock()
    {
        var world = World([], [(CarrotSeed, 6), (Dung, 5)]);
        var preset = Preset(small: [S(CarrotSeed)]);
        var reserved = new Dictionary<int, int>();

        Assert.Equal(new PlantChoice(CarrotSeed, Carrot, 4, Dung), Picks.Seed(Pot(1), SmallKind, preset, world, reserved));
        // The first pot reserves four carrots and four Dung. The fertilizer amount is taken from
        // the same map, and Dung is the only fertilizer in stock.
        Assert.Equal(new Dictionary<int, int> { [CarrotSeed] = 4, [Dung] = 4 }, reserved);
        // Only 6 - 4 = 2 carrots are left free, fewer than a pot needs, so the second pot gets
        // null.
        Assert.Null(Picks.Seed(Pot(2), SmallKind, preset, world, reserved));
    }

    [Fact]
    public void Fertilizer_TakesAPartlyCoveringKindReservesWhatIsFreeThenMovesOn()
    {
        var world = World([], [(Dung, 4), (Ash, 20)]);
        var reserved = new Dictionary<int, int>();
        var preset = Preset();

        // Four Dung cannot cover the 10 needed, but a partly covering kind is still taken, and all
        // four free units are reserved.
        Assert.Equal(Dung, Picks.Fertilizer(Carrot, 10, preset, world, reserved));
        Assert.Equal(4, reserved[Dung]);
        // Dung now has nothing free, so the pick moves on to Ash and reserves the full 10.
        Assert.Equal(Ash, Picks.Fertilizer(Carrot, 10, preset, world, reserved));
        Assert.Equal(10, reserved[Ash]);
        // A preset limited to Dung finds none free and returns 0 for no fertilizer.
        Assert.Equal(0, Picks.Fertilizer(Carrot, 10, Preset(ferts: [Dung]), world, reserved));
    }

    [Theory]
    [InlineData(WhenOut.Preset, Bean, true, new[] { Dung, Ash })]        // another crop's row does not apply
    [InlineData(WhenOut.Preset, Carrot, true, new[] { Bone, Ash, Dung })] // own list, then the farm's, no repeats
    [InlineData(WhenOut.None, Carrot, true, new[] { Bone, Ash })]         // own list is final
    [InlineData(WhenOut.Preset, Carrot, false, new int[0])]               // fertilizing off
    public void FertilizerOrder_FollowsTheCropsRowAndWhenOut(WhenOut whenOut, int rowPlant, bool fertilize, int[] expected)
    {
        var preset = Preset(perCrop: [new CropFertilizer(rowPlant, [Bone, Ash], whenOut)], fertilize: fertilize);

        Assert.Equal(expected, Picks.FertilizerOrder(preset, Carrot));
    }

    [Fact]
    public void RobotFills_MovesOnlyFollowingTiersToTheSizeSeed()
    {
        var robot = Robot(7,
            new RobotTier(4, 0, 0),            // empty: follows
            new RobotTier(4, BeanSeed, 0),     // noted as filled with bean: follows
            new RobotTier(4, BeanSeed, 0),     // not noted, not the size seed: the player's pick
            new RobotTier(4, CarrotSeed, 0));  // already the size seed
        var world = World([], [(CarrotSeed, 9), (BeanSeed, 9), (Ash, 1)], [robot]);
        var filled = new Dictionary<(long, int), int> { [(7, 1)] = BeanSeed };

        // Only tiers 0 and 1 move, to carrot with Ash. Tier 2 holds an unnoted non-size seed and
        // is treated as the player's, and tier 3 already holds the size seed.
        Assert.Equal([new TierSwitch(7, 0, CarrotSeed, Ash), new TierSwitch(7, 1, CarrotSeed, Ash)],
            Picks.RobotFills(world, Book(Preset()), filled));
    }

    [Theory]
    [InlineData(5, CarrotSeed, Ash)]   // 9 - 4 keeps 5
    [InlineData(6, 0, 0)]              // carrot's reserve broken, one bean cannot fill: the tier is emptied
    public void RobotFills_SizeSeedKeepsItsReserveOrEmptiesTheTier(int keep, int seed, int fert)
    {
        var world = World([], [(CarrotSeed, 9), (BeanSeed, 1), (Ash, 1)], [Robot(7, new RobotTier(4, BeanSeed, 0))]);
        var filled = new Dictionary<(long, int), int> { [(7, 0)] = BeanSeed };

        Assert.Equal([new TierSwitch(7, 0, seed, fert)],
            Picks.RobotFills(world, Book(Preset(small: [S(CarrotSeed, keep), S(BeanSeed)])), filled));
    }

    [Fact]
    public void NoteFollowing_NotesOnlyUnnotedTiersCarryingTheSizeSeed()
    {
        var robot = Robot(7, new RobotTier(4, CarrotSeed, 0), new RobotTier(4, BeanSeed, 0),
            new RobotTier(4, 0, 0), new RobotTier(4, CarrotSeed, 0));
        var world = World([], [(CarrotSeed, 9)], [robot]);
        var filled = new Dictionary<(long, int), int> { [(7, 3)] = Picks.PlayerPicked };

        Picks.NoteFollowing(world, Book(Preset()), filled);

        // Only tier 0 is noted: it carries the size seed and had no note. Bean tier 1 and empty
        // tier 2 are not noted, and tier 3's player mark is kept.
        Assert.Equal(new Dictionary<(long, int), int> { [(7, 0)] = CarrotSeed, [(7, 3)] = Picks.PlayerPicked }, filled);
    }

    [Theory]
    [InlineData(3, true)]    // 9 - 2 keeps 3
    [InlineData(8, false)]   // the replacement must keep its own reserve
    public void RobotSwitches_MovesAnUncoveredPickedTierToTheNextSeed(int beanKeep, bool switches)
    {
        var robot = Robot(7,
            new RobotTier(4, CarrotSeed, 0),   // picked by the player, 2 carrots cannot fill it
            new RobotTier(4, BeanSeed, 0),     // still covered
            new RobotTier(4, CarrotSeed, 0));  // follows its size: left to RobotFills
        var world = World([], [(CarrotSeed, 2), (BeanSeed, 9), (Ash, 1)], [robot]);
        var filled = new Dictionary<(long, int), int> { [(7, 0)] = Picks.PlayerPicked, [(7, 2)] = CarrotSeed };

        var found = Picks.RobotSwitches(world, Book(Preset(small: [S(CarrotSeed), S(BeanSeed, beanKeep)])), filled);

        // Tier 0 is the player's pick with only 2 carrots against 4 needed, so it moves to beans
        // only when 9 - 2 = 7 still keeps the bean reserve. Keep 8 blocks the move. Tier 2 follows
        // its size, so it is left to RobotFills.
        Assert.Equal(switches ? [new TierSwitch(7, 0, BeanSeed, Ash)] : [], found);
    }
}
