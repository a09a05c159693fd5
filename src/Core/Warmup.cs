using System.Collections.Generic;

namespace FarmHub.Core;

/// <summary>
/// Builds the farm window against a world nobody is playing in, so the first open the
/// player sees is not the first build.
///
/// Nothing is written: a Home that refuses every call makes sure no command can go out.
/// </summary>
public static class Warmup
{
    /// <summary>
    /// These ids only have to agree with each other inside this sample world.
    /// </summary>
    const int Small = 1, Wheat = 100, WheatSeed = 200, Compost = 300, Room = 10;

    static FarmWorld World()
    {
        FarmCatalog catalog = new(
            Kinds: new Dictionary<int, PotKind> { [Small] = new(Small, "Planter", null, 2, 0, 0, false, 0) },
            Crops: new Dictionary<int, Crop> { [Wheat] = new(Wheat, "Wheat", null, Small, 48, 1, false) },
            Seeds: new Dictionary<int, SeedItem> { [WheatSeed] = new(WheatSeed, "Wheat Seed", null, Wheat) },
            Fertilizers: new Dictionary<int, Fertilizer> { [Compost] = new(Compost, "Compost", null, 0.2f) });

        HashSet<int> unsuitable = [];  // No crop is unsuitable in this sample world.

        // One pot per state, empty, growing with a problem, and ripe with fertilizer, so each kind
        // of row is built at least once.
        List<Pot> pots =
        [
            new Pot(1, Small, 1, Room, PotState.Empty, 0, Problems.None, 0, null, null, 0, false, 0, true, unsuitable),
            new Pot(2, Small, 1, Room, PotState.Growing, Wheat, Problems.Dry, 0.5f, HoursToRipe: 10, null, 0, false, 0, true, unsuitable),
            new Pot(3, Small, 2, Room, PotState.Ripe, Wheat, Problems.None, 1, null, HoursToRot: 3, Compost, false, 0, true, unsuitable),
        ];

        // A single robot with one tier on the wheat seed, so the robot section is not built empty.
        List<Robot> fleet = [new Robot(9, "Robot", 1, [new RobotTier(2, WheatSeed, 0)], 50, 100, true)];

        return new FarmWorld(
            catalog, pots, fleet,
            Owned: new Dictionary<int, int> { [WheatSeed] = 5, [Compost] = 5 },
            AreaNames: new Dictionary<int, string> { [Room] = "Greenhouse" },
            PlayerFloor: 1,
            SaveKey: "warm-up") { Stamina = 50, ChoreCost = 2, ShowIds = new Dictionary<long, long> { [2] = 20, [3] = 30 } };
    }

    /// <summary>Builds every text the window and the HUD show once, and runs one press against Home.</summary>
    public static void Run()
    {
        var world = World();
        var book = PresetBook.First(Texts.FirstPresetName.Pick(false));
        var views = new ViewCache();
        views.Window(world, book, new ViewSettings("", 12, false));
        views.Hud(world, book, 12, true);
        CatalogView.Write(world.Catalog);
        FarmMessages.Describe(FarmRun.Plant(new Home(world), book, null), false);
    }


    /// <summary>A Home that records nothing and decides nothing — the window is built against it and never used to act.</summary>
    sealed class Home(FarmWorld world) : IFarmGame
    {
        /// <summary>
        /// Every read returns the sample world at once, and every action returns false.
        /// </summary>
        public FarmRead Read() => new FarmRead.Ready(world);
        public bool Plant(long potId, int plantId, int seedCount, int seedItemId, int fertId) => false;
        public bool Fertilize(long potId, int fertId) => false;
        public bool Tend(long potId, TendAction action) => false;
        public bool TendAll() => false;
        public bool SetRobotTier(long robotId, int tier, int seedId, int fertId) => false;
    }
}
