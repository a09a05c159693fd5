/*
 * Builds the window and HUD views from the shared Farm or Calm world and the FloorOne book, parses
 * the JSON text they return, and finds pots by id or shown id. Both views read the same book, so a
 * pot's plan, its chores and the summary counts are checked against one setup. The cache test
 * counts rebuilds to show which inputs make it build again.
 */
using System.Text.Json;
using FarmHub.Core;
using Xunit;
using static FarmHub.Tests.Core.W;

namespace FarmHub.Tests.Core;

public class ViewTests
{
    // Pot 2 is on floor 2, which no use covers; pot 6 is of a kind the catalog lacks; pot 7 is busy.
    static readonly Pot[] Pots =
    [
        Pot(1, area: Kitchen), Pot(2, floor: 2, area: Kitchen), Pot(3, PotState.Growing, problems: Problems.Dry),
        Pot(4, PotState.Growing, fert: Ash), Pot(5, PotState.Ripe, rot: 2), Pot(6, PotState.Ripe, kind: 9),
        Pot(7, PotState.Growing, problems: Problems.Pests, pending: true), Pot(8, PotState.Ripe),
    ];

    /// <summary>
    /// A small pot of capacity 4 takes 4 carrots of size 1. Pot 1 takes 4 of the 9, pot 5 takes 4
    /// more, and the 1 left is too few for pot 8.
    /// </summary>
    static readonly FarmWorld Farm = World(Pots, [(CarrotSeed, 9), (Dung, 9)]);
    static readonly FarmWorld Calm = Farm with { Pots = Pots.Where(pot => pot.Id != 7).ToList() };
    /// <summary>
    /// FloorOne names only f1 and has no per-pot overrides.
    /// </summary>
    static readonly PresetBook FloorOne = new([Preset()], Map(("f1", "p1")), new Dictionary<string, IReadOnlyDictionary<long, string>>());
    static readonly ViewSettings Settings = new("F", 12, false);

    /// <summary>
    /// Single throws unless exactly one pot matches, so every lookup also proves the id appears
    /// once.
    /// </summary>
    static JsonElement PotIn(JsonElement root, string array, string key, string id) =>
        root.GetProperty(array).EnumerateArray().Single(pot => pot.GetProperty(key).GetString() == id);

    [Fact]
    public void Window_WritesThePlanBesideEachPot()
    {
        var root = JsonDocument.Parse(FarmView.Ready(Farm, FloorOne, Settings)).RootElement;

        var one = PotIn(root, "pots", "id", "1");
        Assert.True(one.GetProperty("canPlant").GetBoolean());
        // Pot 1 gets the preset's first seed for capacity 4 with a count of 4 over size 1, and
        // dung, the first fertilizer.
        Assert.Equal("""{"seed":11,"count":4,"fert":51}""", one.GetProperty("next").GetRawText());
        Assert.Equal("floor", one.GetProperty("from").GetString());
        var two = PotIn(root, "pots", "id", "2");
        Assert.True(two.GetProperty("canPlant").GetBoolean());
        // Pot 2 can be planted yet has no plan, and its empty preset and source show that no use
        // covers it.
        Assert.False(two.TryGetProperty("next", out _));
        Assert.Equal(("", ""), (two.GetProperty("preset").GetString(), two.GetProperty("from").GetString()));
        var three = PotIn(root, "pots", "id", "3");
        Assert.False(three.GetProperty("canPlant").GetBoolean());
        // Growing pot 3 holds no fertilizer, so it is offered dung. Pot 4 already holds ash and is
        // offered none.
        Assert.Equal(Dung, three.GetProperty("nextFert").GetInt32());
        Assert.False(PotIn(root, "pots", "id", "4").TryGetProperty("nextFert", out _));
        // Pot 6's kind is not in the catalog, so it is left out of the list and of the total of 7.
        Assert.DoesNotContain(root.GetProperty("pots").EnumerateArray(), pot => pot.GetProperty("id").GetString() == "6");
        // Pots 1 and 2 are empty, but only pot 1 has a plan, so plant is 1. Pot 6 is excluded, so
        // ripe counts only pots 5 and 8.
        Assert.Equal("""{"total":7,"ripe":2,"rot":1,"pests":1,"dry":1,"empty":2,"plant":1,"fert":1}""",
            root.GetProperty("counts").GetRawText());
    }

    [Fact]
    public void NeedsYou_CountsPotsWithAChoreOrASeedOnce()
    {
        // 1 has a seed, 3 wants water, 5 and 8 a harvest; 2 has no preset, 6 an unknown kind.
        Assert.Equal(4, FarmView.NeedsYou(Calm, FloorOne));
    }

    [Fact]
    public void Hud_CountsChoresReplantsAndPotsWithNoSeed()
    {
        var root = JsonDocument.Parse(HudView.Ready(Farm, FloorOne, 12, true)).RootElement;

        // Pot 7 is pending, so its pests are not the player's chore.
        Assert.Equal("""{"harvest":2,"water":1,"pests":0,"weeds":0,"clean":0}""", root.GetProperty("chores").GetRawText());
        Assert.Equal(2, root.GetProperty("replant").GetInt32());
        Assert.Equal(1, root.GetProperty("noSeed").GetInt32());
        // The name joins pot 2's kind name and its area's name.
        Assert.Equal("Small pot, Kitchen", root.GetProperty("noSeedName").GetString());
        // Pot 1's planting takes 4 of the 9 carrot seeds first: pot 5 can replant, pot 8 then cannot.
        Assert.Equal(CarrotSeed, PotIn(root, "pots", "show", "50").GetProperty("then").GetInt32());
        Assert.Equal(0, PotIn(root, "pots", "show", "80").GetProperty("then").GetInt32());
    }

    [Fact]
    public void ViewCache_RebuildsOnlyWhenItsInputsMove()
    {
        // Builds counts every rebuild of either view, so each step below shows whether the last
        // call rebuilt.
        var cache = new ViewCache();

        var (hud, badge) = cache.Hud(Calm, FloorOne, 12, false);
        Assert.Same(hud, cache.Hud(Calm, FloorOne, 12, false).Hud);
        Assert.Same(cache.Window(Calm, FloorOne, Settings), cache.Window(Calm, FloorOne, Settings));
        // One Hud build and one Window build make 2. The badge is the same 4 that NeedsYou gives
        // for Calm.
        Assert.Equal((2, 4), (cache.Builds, badge));

        // A copy equal in value still counts as a new input and rebuilds.
        var sameAgain = FloorOne with { };
        cache.Hud(Calm, sameAgain, 12, false);
        Assert.Equal(3, cache.Builds);

        // Planting pot 1 removes its seed chore, so the badge falls from 4 to 3 and the HUD
        // rebuilds.
        var planted = Calm with { Pots = Calm.Pots.Select(p => p.Id == 1 ? p with { State = PotState.Growing } : p).ToList() };
        Assert.Equal(3, cache.Hud(planted, sameAgain, 12, false).Badge);
        Assert.Equal(4, cache.Builds);

        // Another save forgets the window too, though nothing it shows has moved.
        cache.Window(Calm with { SaveKey = "s2" }, FloorOne, Settings);
        Assert.Equal(5, cache.Builds);
    }
}
