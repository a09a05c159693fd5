/*
 * Holds the shared fixtures: a catalog of two pot kinds, three crops with their seeds, three
 * fertilizers, and helpers that make pots, worlds, robots, seed steps, presets and books. Each
 * helper has defaults that tests override by parameter name. Presets key their seed lists by pot
 * capacity, 4 and 10, which matches the two kinds. World gives each pot a shown id of ten times
 * its own.
 */
using FarmHub.Core;

namespace FarmHub.Tests.Core;

/// <summary>Small farms for the Core tests. Ids agree across every file in tests/Core.</summary>
internal static class W
{
    public const int Small = 1, Big = 2;                         // capacities 4 and 10
    public const int Carrot = 100, Pumpkin = 200, Bean = 300;    // sizes 1, 5 and 2
    public const int CarrotSeed = 11, PumpkinSeed = 22, BeanSeed = 33;
    public const int Dung = 51, Ash = 52, Bone = 53;
    public const int Kitchen = 3;

    /// <summary>
    /// Apart from id, name, capacity and size, every kind, crop and fertilizer carries the same
    /// values. Tests can therefore tell them apart only by those four.
    /// </summary>
    public static readonly FarmCatalog Catalog = new(
        new Dictionary<int, PotKind>
        {
            [Small] = new(Small, "Small pot", "", 4, 0, 0, false, 0),
            [Big] = new(Big, "Big pot", "", 10, 0, 0, false, 0),
        },
        new Dictionary<int, Crop>
        {
            [Carrot] = new(Carrot, "Carrot", "", 1, 10, 1, false),
            [Pumpkin] = new(Pumpkin, "Pumpkin", "", 5, 10, 1, false),
            [Bean] = new(Bean, "Bean", "", 2, 10, 1, false),
        },
        new Dictionary<int, SeedItem>
        {
            [CarrotSeed] = new(CarrotSeed, "Carrot seed", "", Carrot),
            [PumpkinSeed] = new(PumpkinSeed, "Pumpkin seed", "", Pumpkin),
            [BeanSeed] = new(BeanSeed, "Bean seed", "", Bean),
        },
        new Dictionary<int, Fertilizer>
        {
            [Dung] = new(Dung, "Dung", "", 1), [Ash] = new(Ash, "Ash", "", 1), [Bone] = new(Bone, "Bone", "", 1),
        });

    /// <summary>
    /// Ninety-nine of each seed, dung and ash, so no plan runs short. Bone is not owned.
    /// </summary>
    public static readonly (int, int)[] Plenty =
        [(CarrotSeed, 99), (PumpkinSeed, 99), (BeanSeed, 99), (Dung, 99), (Ash, 99)];

    /// <summary>
    /// An empty pot holds crop 0 and any other state holds Carrot. Only growing pots get 5 for the
    /// value after 0.5f; the rest get null. The unsuitable items become a set.
    /// </summary>
    public static Pot Pot(long id, PotState state = PotState.Empty, int kind = Small, int floor = 1, int area = 0,
        Problems problems = Problems.None, int fert = 0, bool pending = false, long robot = 0, float? rot = null,
        params int[] unsuitable) =>
        new(id, kind, floor, area, state, state == PotState.Empty ? 0 : Carrot, problems, 0.5f,
            state == PotState.Growing ? 5 : null, rot, fert, pending, robot, true, unsuitable.ToHashSet());

    /// <summary>
    /// Owned items become a dictionary keyed by item, so naming an item twice throws. Kitchen is
    /// the only named area, and the save key defaults to s1.
    /// </summary>
    public static FarmWorld World(Pot[] pots, (int Item, int Count)[]? owned = null, Robot[]? robots = null,
        string saveKey = "s1", int floor = 1) =>
        new(Catalog, pots, robots ?? [], (owned ?? []).ToDictionary(o => o.Item, o => o.Count),
            new Dictionary<int, string> { [Kitchen] = "Kitchen" }, floor, saveKey)
        {
            // Pot 5 is shown as 50, pot 8 as 80.
            ShowIds = pots.ToDictionary(p => p.Id, p => p.Id * 10),
        };

    public static Robot Robot(long id, params RobotTier[] tiers) => new(id, "Robot " + id, 1, tiers, 50, 100, true);

    public static SeedStep S(int item, int keep = 0) => new(item, keep);

    /// <summary>Small pots take carrot then bean, big pots bean; the farm's fertilizers are dung then ash.</summary>
    public static FarmPreset Preset(string id = "p1", string name = "Main", SeedStep[]? small = null,
        SeedStep[]? big = null, int[]? ferts = null, CropFertilizer[]? perCrop = null, bool skip = true,
        bool fertilize = true, bool auto = false) =>
        new(id, name,
            new Dictionary<int, IReadOnlyList<SeedStep>> { [4] = small ?? [S(CarrotSeed), S(BeanSeed)], [10] = big ?? [S(BeanSeed)] },
            ferts ?? [Dung, Ash], perCrop ?? [], skip, fertilize, auto);

    /// <summary>A book whose "all" use names the first preset.</summary>
    public static PresetBook Book(params FarmPreset[] presets) =>
        new(presets, Map(("all", presets[0].Id)), new Dictionary<string, IReadOnlyDictionary<long, string>>());

    /// <summary>
    /// A repeated key throws, as ToDictionary does.
    /// </summary>
    public static Dictionary<string, string> Map(params (string Key, string Value)[] pairs) =>
        pairs.ToDictionary(p => p.Key, p => p.Value);
}
