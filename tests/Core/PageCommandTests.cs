/*
 * Checks PageCommand.Parse, which turns a pipe-separated message from the page into a typed
 * command. It returns null for anything not carrying this mod's prefix or not matching the exact
 * field count and value range of its kind. Show flattens each parsed command to a string so one
 * expected text per row can cover every kind.
 */
using FarmHub.Core;
using Xunit;

namespace FarmHub.Tests.Core;

public class PageCommandTests
{
    /// <summary>
    /// Commands carrying pot lists are printed by hand so their lists show as ids. Every other kind
    /// falls back to its record ToString, which is why expectations read like "Focus { IsTyping =
    /// True }".
    /// </summary>
    static string Show(PageCommand? command) => command switch
    {
        null => "null",
        PageCommand.Plant p => "Plant " + Ids(p.PotIds),
        PageCommand.Fertilize f => "Fertilize " + Ids(f.PotIds),
        PageCommand.Assign a => $"Assign '{a.PresetId}' {Ids(a.PotIds)}",
        _ => command.ToString()!,
    };

    /// <summary>
    /// A null list prints as "all", which is how plantall and fertall parse.
    /// </summary>
    static string Ids(IReadOnlyList<long>? ids) => ids is null ? "all" : string.Join(",", ids);

    [Theory]
    [InlineData("toggle", "Toggle { }")]
    [InlineData("close", "Close { }")]
    [InlineData("ready", "Ready { }")]
    [InlineData("noscript", "NoScript { }")]
    [InlineData("focus|1", "Focus { IsTyping = True }")]
    [InlineData("focus|0", "Focus { IsTyping = False }")]
    [InlineData("plantall", "Plant all")]
    [InlineData("plant|3,,4,3", "Plant 3,4,3")]
    [InlineData("fertall", "Fertilize all")]
    [InlineData("fert|5", "Fertilize 5")]
    [InlineData("tend|-5", "Tend { PotId = -5 }")]
    [InlineData("tendall", "TendAll { }")]
    [InlineData("assign|p2|1,2", "Assign 'p2' 1,2")]
    [InlineData("assign||1", "Assign '' 1")]
    [InlineData("savepreset|{\"name\":\"a|b\"}", "SavePreset { Json = {\"name\":\"a|b\"} }")]
    [InlineData("deletepreset|p2", "DeletePreset { PresetId = p2 }")]
    [InlineData("rotwarn|1", "RotWarn { Hours = 1 }")]
    [InlineData("rotwarn|96", "RotWarn { Hours = 96 }")]
    [InlineData("robots|1", "Robots { IsKeepingStocked = True }")]
    [InlineData("frompresets|0", "FromPresets { IsOn = False }")]
    [InlineData("robottier|7|2|11|0", "RobotTier { RobotId = 7, Tier = 2, SeedId = 11, FertId = 0 }")]
    [InlineData("diag|bad|worse", "Note { Text = bad|worse }")]
    public void Parse_ReadsEachKind(string body, string expected)
    {
        Assert.Equal(expected, Show(PageCommand.Parse(PageCommand.Prefix + body)));
    }

    [Theory]
    [InlineData("slmod|other|toggle")]
    [InlineData("SLMOD|FARMHUB|toggle")]
    [InlineData("toggle")]
    [InlineData("slmod|farmhub|nosuch")]
    [InlineData("slmod|farmhub|toggle|x")]
    [InlineData("slmod|farmhub|plant|1,2|x")]
    [InlineData("slmod|farmhub|plant|")]
    [InlineData("slmod|farmhub|plant|1,x")]
    [InlineData("slmod|farmhub|assign|p1|")]
    [InlineData("slmod|farmhub|tend|")]
    [InlineData("slmod|farmhub|focus|2")]
    [InlineData("slmod|farmhub|deletepreset|")]
    [InlineData("slmod|farmhub|rotwarn|0")]
    [InlineData("slmod|farmhub|rotwarn|97")]
    [InlineData("slmod|farmhub|rotwarn|+5")]
    [InlineData("slmod|farmhub|robots|yes")]
    [InlineData("slmod|farmhub|robottier|7|3|11|0")]
    [InlineData("slmod|farmhub|robottier|7|1|-11|0")]
    [InlineData("slmod|farmhub|robottier|x|1|11|0")]
    [InlineData("slmod|farmhub|robottier|7|1|11")]
    public void Parse_RejectsWhatIsNotOneOfOurs(string message)
    {
        Assert.Null(PageCommand.Parse(message));
    }
}
