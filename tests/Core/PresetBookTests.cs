/*
 * Checks PresetBook, which resolves which preset governs a pot and applies edits, and PresetJson,
 * which stores and loads the book. Lookup runs from the pot's mark in its save, to its area, to
 * its floor, to "all", and skips keys naming a missing preset. Save, Delete and Assign each return
 * a new book and leave the original unchanged. Reading sanitizes input: it clamps, drops
 * duplicates and discards entries it cannot use, and returns null only when the presets array is
 * missing.
 */
using FarmHub.Core;
using Xunit;
using static FarmHub.Tests.Core.W;

namespace FarmHub.Tests.Core;

public class PresetBookTests
{
    /// <summary>
    /// The "f2" use and pot 2's mark name "gone", which no preset has, to exercise fall-through.
    /// </summary>
    static PresetBook Ladder() => new(
        [Preset("pp"), Preset("pa"), Preset("pf"), Preset("pall")],
        Map(("a3", "pa"), ("f1", "pf"), ("f2", "gone"), ("all", "pall")),
        new Dictionary<string, IReadOnlyDictionary<long, string>>
        {
            ["s1"] = new Dictionary<long, string> { [1] = "pp", [2] = "gone" },
        });

    [Theory]
    [InlineData(1, 3, 1, "s1", "pp")]     // the pot's own mark
    [InlineData(5, 3, 1, "s1", "pa")]     // its area
    [InlineData(2, 4, 1, "s1", "pf")]     // a mark naming a missing preset falls through to the floor
    [InlineData(5, 4, 2, "s1", "pall")]   // a floor use naming a missing preset falls through to all
    [InlineData(1, 4, 3, "s2", "pall")]   // another save's marks do not apply
    public void PresetFor_PotThenAreaThenFloorThenAll(long potId, int area, int floor, string save, string expected)
    {
        Assert.Equal(expected, Ladder().PresetFor(save, Pot(potId, area: area, floor: floor)).Id);
    }

    [Fact]
    public void PresetForFloor_FloorUseThenAll()
    {
        // Floor 1 uses pf, floor 2's use names a missing preset, and floor 5 has no use, so both
        // fall to pall.
        Assert.Equal(["pf", "pall", "pall"], new[] { 1, 2, 5 }.Select(floor => Ladder().PresetForFloor(floor).Id));
    }

    [Fact]
    public void Save_NewPresetTakesAFreeIdAndTheUsesItAsksFor()
    {
        var book = new PresetBook([Preset("p1"), Preset("p3")], Map(("all", "p1"), ("f1", "p1"), ("a2", "p3")),
            new Dictionary<string, IReadOnlyDictionary<long, string>>());

        // The new preset gets p4, one past the highest id, not the free p2. "x9" is ignored, the
        // repeated "a5" is stored once, and "f1" moves from p1 to p4.
        var saved = book.Save(Preset("", "Fresh"), ["f1", "x9", "a5", "a5"]);

        Assert.Equal(["p1", "p3", "p4"], saved.Presets.Select(p => p.Id));
        Assert.Equal(Map(("all", "p1"), ("a2", "p3"), ("f1", "p4"), ("a5", "p4")), saved.Uses);
        // The original book still has two presets, so Save returned a copy.
        Assert.Equal(2, book.Presets.Count);
    }

    [Fact]
    public void Save_EditedPresetStaysInPlaceAndDropsTheUsesItNoLongerLists()
    {
        var book = new PresetBook([Preset("p1"), Preset("p2")], Map(("all", "p1"), ("a2", "p2")),
            new Dictionary<string, IReadOnlyDictionary<long, string>>());

        // The edited p2 keeps its place in the list and loses "a2", which it no longer lists,
        // while "all" moves from p1 to p2.
        var saved = book.Save(Preset("p2", "Renamed"), ["all"]);

        Assert.Equal(["Main", "Renamed"], saved.Presets.Select(p => p.Name));
        Assert.Equal(Map(("all", "p2")), saved.Uses);
    }

    [Fact]
    public void Delete_DropsThePresetItsUsesAndItsPotMarks()
    {
        var book = Ladder().Delete("pp").Delete("pa");

        Assert.Equal(["pf", "pall"], book.Presets.Select(p => p.Id));
        Assert.Equal(Map(("f1", "pf"), ("f2", "gone"), ("all", "pall")), book.Uses);
        // Deleting pp and pa removes the "a3" use and pot 1's mark. Entries naming "gone" stay,
        // since no deleted preset matched them.
        Assert.Equal(new Dictionary<long, string> { [2] = "gone" }, book.Overrides["s1"]);
    }

    [Fact]
    public void Assign_MarksPotsOfOneSaveAndAnEmptyIdClearsThem()
    {
        var book = Ladder();

        var marked = book.Assign("s1", [3, 4], "pa").Assign("s2", [3], "pf");
        // Clearing pot 3, which had no mark in s1, is harmless. Pot 4 keeps "pa" and pot 2 keeps
        // "gone".
        var cleared = marked.Assign("s1", [1, 3], "");

        Assert.Equal(new Dictionary<long, string> { [2] = "gone", [4] = "pa" }, cleared.Overrides["s1"]);
        Assert.Equal("pf", cleared.OverrideFor("s2", 3));
        // The first book is untouched by the chained Assign calls.
        Assert.Equal(new Dictionary<long, string> { [1] = "pp", [2] = "gone" }, book.Overrides["s1"]);
    }

    [Fact]
    public void WriteBookThenReadBook_GivesTheSameBook()
    {
        var preset = new FarmPreset("p1", "Main",
            new Dictionary<int, IReadOnlyList<SeedStep>> { [4] = [S(CarrotSeed, 2), S(BeanSeed)], [10] = [S(BeanSeed, 5)] },
            [Ash, Dung], [new CropFertilizer(Carrot, [Bone], WhenOut.None), new CropFertilizer(Bean, [Dung, Ash], WhenOut.Preset)],
            SkipUnsuitable: false, Fertilize: false, AutoReplant: true);
        var book = new PresetBook([preset, Preset("p2")], Map(("all", "p1"), ("f-1", "p2")),
            new Dictionary<string, IReadOnlyDictionary<long, string>>
            {
                ["s1"] = new Dictionary<long, string> { [5] = "p2" },
                ["s2"] = new Dictionary<long, string>(),
            });

        var text = PresetJson.WriteBook(book);
        var back = PresetJson.ReadBook(text)!;

        // Writing, reading and writing again gives identical text.
        Assert.Equal(text, PresetJson.WriteBook(back));
        var read = back.Presets[0];
        Assert.Equal([S(CarrotSeed, 2), S(BeanSeed)], read.SeedsFor(4));
        Assert.Equal([S(BeanSeed, 5)], read.SeedsFor(10));
        Assert.Equal([Ash, Dung], read.Fertilizers);
        Assert.Equal((WhenOut.None, WhenOut.Preset), (read.PerCrop[0].WhenOut, read.PerCrop[1].WhenOut));
        Assert.Equal([Dung, Ash], read.PerCrop[1].Order);
        Assert.Equal((false, false, true), (read.SkipUnsuitable, read.Fertilize, read.AutoReplant));
        Assert.Equal(book.Uses, back.Uses);
        // Save s2 had no marks, so it does not survive the round trip.
        Assert.Equal(["s1"], back.Overrides.Keys);
        Assert.Equal("p2", back.OverrideFor("s1", 5));
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("not json", false)]
    [InlineData("[]", false)]
    [InlineData("{}", false)]
    [InlineData("{\"presets\":{}}", false)]
    [InlineData("{\"presets\":[]}", true)]   // no presets yet is a real answer
    public void ReadBook_GivesNullForTextWithNoPresetsArray(string text, bool readable)
    {
        // Any text without a presets array gives null, while an empty array is read as a book with
        // no presets.
        Assert.Equal(readable, PresetJson.ReadBook(text) is { Presets.Count: 0 });
    }

    [Theory]
    [InlineData("{nope")]
    [InlineData("[1]")]
    public void ReadEdit_BadTextGivesNull(string text) => Assert.Null(PresetJson.ReadEdit(text, "New"));

    [Fact]
    public void ReadBook_ClampsDedupesAndDropsWhatItCannotUse()
    {
        // The name is trimmed and cut to 40 characters. A keep of 12000 clamps to 9999 and
        // negative keeps become 0. Item 0, a repeated item, and the "x" and "0" keys are dropped.
        // Fertilizers lose repeats and -1, and 2.9 becomes 2. The second plant-100 row and plant 0
        // are dropped, and "odd" reads as WhenOut.Preset. Unknown use keys and empty values are
        // dropped, so "f-1" is kept, as are the preset with no id and the non-numeric save key.
        const string text = """
            {"presets":[
              {"id":"p1","name":"   A name well past the forty character cap, really   ",
               "seeds":{"4":[{"item":11,"keep":12000},{"item":11,"keep":1},{"item":33,"keep":-3},{"item":0},{"item":22}],
                        "x":[{"item":11}],"0":[{"item":11}]},
               "ferts":[52,51,52,-1,2.9],
               "perCrop":[{"plant":100,"order":[53,53,51],"whenOut":"none"},{"plant":100,"order":[52]},
                          {"plant":300,"whenOut":"odd"},{"plant":0}]},
              {"name":"no id"}],
             "uses":{"all":"p1","zz":"p1","f-1":"p1","a2":""},
             "saves":{"s1":{"5":"p1","x":"p1","6":""}}}
            """;

        var book = PresetJson.ReadBook(text)!;
        var preset = Assert.Single(book.Presets);

        Assert.Equal("A name well past the forty character cap", preset.Name);
        Assert.Equal([4], preset.Seeds.Keys);
        Assert.Equal([S(CarrotSeed, 9999), S(BeanSeed, 0), S(PumpkinSeed, 0)], preset.SeedsFor(4));
        Assert.Equal([Ash, Dung, 2], preset.Fertilizers);
        Assert.Equal([(Carrot, WhenOut.None), (Bean, WhenOut.Preset)], preset.PerCrop.Select(row => (row.PlantId, row.WhenOut)));
        Assert.Equal([Bone, Dung], preset.PerCrop[0].Order);
        // Missing flags read as SkipUnsuitable and Fertilize on, AutoReplant off.
        Assert.Equal((true, true, false), (preset.SkipUnsuitable, preset.Fertilize, preset.AutoReplant));
        Assert.Equal(Map(("all", "p1"), ("f-1", "p1")), book.Uses);
        Assert.Equal(new Dictionary<long, string> { [5] = "p1" }, book.Overrides["s1"]);
    }

    [Fact]
    public void ReadEdit_BlankNameTakesTheFallbackAndUsesAreFilteredOnce()
    {
        // A blank name takes the fallback "New". Uses drop the unknown key, the repeat of "f1" and
        // the non-string 7, keeping the first-seen order.
        var edit = PresetJson.ReadEdit("""{"name":"   ","uses":["f1","bad","f1",7,"a2"]}""", "New")!;

        Assert.Equal(("", "New"), (edit.Preset.Id, edit.Preset.Name));
        Assert.Equal(["f1", "a2"], edit.Uses);
    }
}
