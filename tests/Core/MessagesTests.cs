/*
 * Checks the text side of the farm. BookEdits applies assign, save and delete commands to a preset
 * book and returns the new book together with a message, and FarmMessages.Describe renders each
 * FarmOutcome in English or Chinese. A failed edit returns the very same book instance, so callers
 * can use the returned book without checking it. IsWorthShowing decides which outcomes deserve a
 * message after a background pass.
 */
using FarmHub.Core;
using Xunit;
using static FarmHub.Tests.Core.W;

namespace FarmHub.Tests.Core;

public class MessagesTests
{
    /// <summary>
    /// Pots 1 and 2 of save s1 carry p1, the default preset whose name appears in messages as Main.
    /// </summary>
    static readonly PresetBook Marked = Book(Preset()).Assign("s1", [1, 2], "p1");

    [Fact]
    public void Assign_WithNoSaveKey_SaysSoAndLeavesTheBook()
    {
        // Without a save key, marks have nowhere to go. The book instance comes back unchanged
        // with the English NoSave text, since false picks English.
        var edit = BookEdits.Assign(Marked, null, new PageCommand.Assign("", [1]), false);

        Assert.Same(Marked, edit.Book);
        Assert.Equal(Texts.NoSave.Pick(false), edit.Message);
    }

    [Theory]
    [InlineData("p1", "Pots now using Main: 2.")]
    [InlineData("zz", "Pots now using zz: 2.")]                              // an unknown id is named as it came
    [InlineData("", "Pots now using their room's or floor's preset: 2.")]    // clears the marks
    public void Assign_MarksThePotsAndCountsThemOnce(string presetId, string message)
    {
        var edit = BookEdits.Assign(Marked, "s1", new PageCommand.Assign(presetId, [2, 3, 3]), false);

        Assert.Equal(message, edit.Message);
        Assert.Equal(presetId == "" ? null : presetId, edit.Book.OverrideFor("s1", 3));
        // Pot 1 was not in the command, so it keeps p1 whatever was assigned to the others.
        Assert.Equal("p1", edit.Book.OverrideFor("s1", 1));
    }

    [Fact]
    public void SavePreset_BadJson_SaysPresetBadAndLeavesTheBook()
    {
        // Unparsable JSON leaves the book as the same instance and picks the PresetBad text.
        var edit = BookEdits.SavePreset(Marked, "{not json", false);

        Assert.Same(Marked, edit.Book);
        Assert.Equal(Texts.PresetBad.Pick(false), edit.Message);
    }

    [Theory]
    [InlineData(false, "New preset", "Preset New preset saved.")]
    [InlineData(true, "新预设", "预设「新预设」已保存。")]
    public void SavePreset_WithoutName_TakesTheNewPresetName(bool isChinese, string name, string message)
    {
        // An empty id makes this a new preset. It takes p2 because p1 is taken, its blank name
        // becomes the language's default, and its "f2" use binds floor 2.
        var edit = BookEdits.SavePreset(Marked, """{"id":"","uses":["f2"]}""", isChinese);

        Assert.Equal(message, edit.Message);
        Assert.Equal(("p2", name), (edit.Book.PresetForFloor(2).Id, edit.Book.PresetForFloor(2).Name));
    }

    [Fact]
    public void DeletePreset_NamesThePresetItDropped()
    {
        var edit = BookEdits.DeletePreset(Marked, "p1", false);

        // The message uses the deleted preset's name, Main, not its id p1.
        Assert.Equal("Preset Main deleted.", edit.Message);
        Assert.Empty(edit.Book.Presets);
    }

    /// <summary>
    /// A count of 1 takes the singular "pot". The short and refused sentences appear only when
    /// their counts are non-zero, Chinese has its own wording, and a NotReady reason is passed
    /// through verbatim.
    /// </summary>
    public static TheoryData<FarmOutcome, bool, string> Described => new()
    {
        { new FarmOutcome.Planted(3, 0, 0), false, "Planting 3 pots." },
        { new FarmOutcome.Planted(1, 2, 1), false,
            "Planting 1 pot. Pots with no seed left in their preset: 2. Pots the game refused: 1." },
        { new FarmOutcome.Fertilizing(0, 1, 0), false,
            "Fertilizing 0 pots. Pots with no fertilizer left in their preset: 1." },
        { new FarmOutcome.Planted(3, 1, 0), true, "正在种植 3 个种植盆。 预设中没有可用种子的种植盆：1 个。" },
        { new FarmOutcome.PlantedOne("Small pot", "Carrot"), false, "Planting Carrot in the Small pot." },
        { new FarmOutcome.PlantedOne("Small pot", "Carrot"), true, "正在Small pot中种植Carrot。" },
        { new FarmOutcome.Tending("Small pot", TendAction.Uproot), false, "Small pot: Uproot poor crop." },
        { new FarmOutcome.NotReady("you are away"), false, "Can't manage the farm right now: you are away." },
        { new FarmOutcome.TendedAll(true, 2, 0), false, "Tend Garden sent. Planting 2 pots." },
        { new FarmOutcome.TendedAll(false, 0, 1), false, "The game would not start Tend Garden. Fertilizing 1 pot." },
        { new FarmOutcome.FromPresets(1, 3), false, "Tend Garden, from your presets: Planting 1 pot. Fertilizing 3 pots." },
        { new FarmOutcome.AutoDone(2, 1, 0), false, "Auto replant: planting 2 pots. Robots: set a new seed for 1 pot size." },
        { new FarmOutcome.AutoDone(0, 0, 2), false, "Robots: out of seeds for 2 pot sizes." },
        { new FarmOutcome.AutoDone(1, 0, 0), true, "自动补种：正在种植 1 个种植盆。" },
    };

    [Theory, MemberData(nameof(Described))]
    public void Describe_SaysEachOutcome(FarmOutcome outcome, bool isChinese, string expected)
    {
        Assert.Equal(expected, FarmMessages.Describe(outcome, isChinese));
    }

    /// <summary>
    /// Background passes that did nothing stay quiet. A manual Planted outcome is never flagged
    /// here, even with three pots.
    /// </summary>
    public static TheoryData<FarmOutcome, bool> Worth => new()
    {
        { new FarmOutcome.AutoDone(0, 0, 0), false },
        { new FarmOutcome.AutoDone(1, 0, 0), true },
        { new FarmOutcome.AutoDone(0, 1, 0), true },
        { new FarmOutcome.AutoDone(0, 0, 1), true },
        { new FarmOutcome.FromPresets(0, 0), false },
        { new FarmOutcome.FromPresets(0, 2), true },
        { new FarmOutcome.Planted(3, 0, 0), false },
    };

    [Theory, MemberData(nameof(Worth))]
    public void IsWorthShowing_OnlyWhatAQuietPassDid(FarmOutcome outcome, bool expected)
    {
        Assert.Equal(expected, FarmMessages.IsWorthShowing(outcome));
    }
}
