/*
 * Runs the loaded plug-in through a shared Host, as the game would. Each test posts page commands,
 * presses keys or steps frames, then asserts on the captured text. That text mixes log lines,
 * notices, script sent to the web page and calls made on the game. Host state lasts across the
 * collection, so tests call Reload first. Each test also puts back any config entry, map or
 * language it changed before it ends, or the tests after it would start from that changed state.
 */
using System.Text.RegularExpressions;
using ExiledToolkit.Web;
using GameCore.HotUpdate.Battle.Logic;
using UnityEngine;
using Xunit;

namespace FarmHub.Tests.Jobs;

/// <summary>One test a job, through Plugin.Load and the frame loop, as the host runs the plug-in.</summary>
[Collection(HostCollection.Name)]
public sealed class JobTests(Host host)
{
    [Fact]
    public void Start_BindsTheConfigLogsAndReadsTheFarm()
    {
        // Started holds only what was printed while the plug-in loaded, so these checks see the
        // first config read and the first frame.
        Assert.Contains("===== Farm Hub 0.5.9 started", host.Started);
        // PanelKey starts as None with Shift required, which is why the key reads Shift+None.
        Assert.Contains("key Shift+None, rot warning 12 h, robots kept stocked False, tend from presets True", host.Started);
        Assert.Equal(12, host.Entry("General", "RotWarnHours").BoxedValue);
        // The ticker runs: the first read shows the HUD button.
        Assert.Contains("web> window.__slfarmhub.live(true,\"\")", host.Started);
    }

    [Fact]
    public void HudButton_ShownAtHomeWithBadgeAndHudData_HiddenAway()
    {
        host.UsePreset(Host.AllSeeds);
        // During returns only what was printed while its action ran, so each assertion sees one
        // step's output.
        var home = host.During(host.Reload);
        // Weeds and dry, ripe, withered and poor need a chore; the small and the lamp pot need planting.
        Assert.Contains("window.__slfarmhub.badge(6)", home);
        Assert.Matches("hud\\(\\{\"ready\":true,\"fromPresets\":true,\"stamina\":60,\"cost\":5,", home);
        Assert.Contains("\"chores\":{\"harvest\":1,\"water\":0,\"pests\":0,\"weeds\":1,\"clean\":2}", home);
        Assert.Contains("\"plant\":2,\"fert\":1", home);

        var away = host.During(() =>
        {
            // After _CurrentMap changes, three frames give the read cycle time to see it. Then the
            // live state, the log line and the HUD data all switch to not ready.
            Host.World._CurrentMap = 7;
            host.Frames(3);
        });
        Assert.Contains("window.__slfarmhub.live(false,\"\")", away);
        Assert.Contains("HUD button hidden", away);
        Assert.Contains("hud({\"ready\":false})", away);
    }

    [Fact]
    public void Window_OpensAndClosesByButtonKeyAndEscape_NotWhileTyping_NotReadyAway()
    {
        host.Reload();
        // Toggle opens a closed window and closes an open one, so two posts give open, then close.
        Assert.Contains("open({\"ready\":true,\"saved\":true,\"floor\":1,", host.During(() => host.Post("toggle")));
        Assert.Contains("window.__slfarmhub.close()", host.During(() => host.Post("toggle")));

        host.Entry("General", "PanelKey").SetSerializedValue("F7");
        // With PanelKeyShift on, F7 alone does nothing and only Shift+F7 opens.
        Assert.DoesNotContain("open(", host.During(() => host.Press(KeyCode.F7)));
        Assert.Contains("open(", host.During(() => host.Press(KeyCode.F7, withShift: true)));
        // Escape closes the window whatever the configured key is.
        Assert.Contains("close()", host.During(() => host.Press(KeyCode.Escape)));

        // focus|1 says a page text field holds the keyboard, so the panel key is ignored until
        // focus|0.
        host.Post("focus|1");
        Assert.DoesNotContain("open(", host.During(() => host.Press(KeyCode.F7, withShift: true)));
        host.Post("focus|0");

        host.Entry("General", "PanelKeyShift").SetSerializedValue("false");
        Assert.Contains("open(", host.During(() => host.Press(KeyCode.F7)));
        Assert.Contains("close()", host.During(() => host.Post("close")));
        // Config entries are shared across tests, so the defaults go back here.
        host.Entry("General", "PanelKeyShift").SetSerializedValue("true");
        host.Entry("General", "PanelKey").SetSerializedValue("None");

        Host.World._CurrentMap = 7;
        Assert.Contains("open({\"ready\":false,\"note\":\"Can\\u0027t manage the farm right now: you are away from home.\"",
            host.During(() => host.Post("toggle")));
        host.Post("close");
    }

    [Fact]
    public void Plant_EveryEmptyPot_ChosenPots_OnePot_SaysEachOutcome()
    {
        host.Reload();
        host.UsePreset(Host.AllSeeds);
        // One pot at a time: pot 11 is planted, pot 12 is not empty, pot 404 does not exist. The
        // list 15,12 reports one pot because 12 is skipped.
        var one = host.During(() => host.Post("plant|11"));
        Assert.Contains("notice> Farm Hub: Planting Wheat in the Small planter.", one);
        Assert.Contains("game> queued action 1610 at 11", one);
        Assert.Contains("notice> Farm Hub: The Small planter is not empty.", host.During(() => host.Post("plant|12")));
        Assert.Contains("notice> Farm Hub: That pot is gone.", host.During(() => host.Post("plant|404")));
        Assert.Contains("notice> Farm Hub: Planting 1 pot.", host.During(() => host.Post("plant|15,12")));

        // Reload puts the pots back as they were before the plantings above.
        host.Reload();
        // The game calls from plantall show up a frame later, so one frame runs inside During.
        var all = host.During(() =>
        {
            host.Post("plantall");
            host.Frames(1);
        });
        Assert.Contains("notice> Farm Hub: Planting 2 pots.", all);
        Assert.Contains("game> pot 11 planted with 2 of seed 200, fertilizer 400", all);
        Assert.Contains("game> pot 15 planted with 2 of seed 201, fertilizer 400", all);

        host.Reload();
        // Keeping back 50 of the only seed leaves nothing to sow, and the notice names the preset
        // whose rule ran dry.
        host.UsePreset("{\"2\":[{\"item\":200,\"keep\":50}]}");
        Assert.Contains("notice> Farm Hub: No seed left for the Small planter (preset Everyday).",
            host.During(() => host.Post("plant|11")));
    }

    [Fact]
    public void Fertilize_EveryGrowingPot_OrChosenPots()
    {
        host.Reload();
        host.UsePreset(Host.AllSeeds);
        // fert|16 fertilizes only that pot. fertall picks every pot that needs fertilizer, two
        // here.
        var chosen = host.During(() => host.Post("fert|16"));
        Assert.Contains("notice> Farm Hub: Fertilizing 1 pot.", chosen);
        Assert.Contains("game> queued action 1611 at 16", chosen);

        host.Reload();
        var all = host.During(() => host.Post("fertall"));
        Assert.Contains("notice> Farm Hub: Fertilizing 2 pots.", all);
        Assert.Contains("game> queued action 1611 at 12", all);
    }

    [Fact]
    public void TendOne_DoesItsMostPressingChore()
    {
        host.Reload();
        // tend|id does one chore, the most pressing: weeds on pot 12. Pot 11 needs nothing.
        var tend = host.During(() => host.Post("tend|12"));
        Assert.Contains("notice> Farm Hub: Small planter: Remove Weeds.", tend);
        Assert.Contains("game> queued action 1614 at 12", tend);
        Assert.Contains("notice> Farm Hub: The Small planter needs nothing right now.", host.During(() => host.Post("tend|11")));
    }

    [Fact]
    public void TendAll_SendsTendGardenThenPlantsAndFertilizesFromPresets()
    {
        host.Reload();
        host.UsePreset(Host.AllSeeds);
        // tendall sends the game's Tend Garden, then plants and fertilizes from presets in the
        // same command, and reports all three in one notice.
        var tend = host.During(() => host.Post("tendall"));
        Assert.Contains("game> Tend Garden: 5 chores lined up", tend);
        Assert.Contains("notice> Farm Hub: Tend Garden sent. Planting 2 pots. Fertilizing 2 pots.", tend);
        // The plug-in's own Tend all plants and fertilizes itself: no second pass from the patrol.
        Assert.DoesNotContain("Tend Garden, from your presets", tend);
    }

    [Fact]
    public void RobotTier_SetsSeedAndFertilizer_OrRefusesASeedTooBig()
    {
        host.Reload();
        // The fields are robot, tier, seed and fertilizer. When the game refuses a seed too big
        // for the tier, that becomes a notice. A seed of 0 is accepted. An unknown robot id is
        // reported as gone.
        Assert.Contains("notice> Farm Hub: Sprout: seed saved.", host.During(() => host.Post("robottier|900|1|201|400")));
        Assert.Contains("robot 900 tier 1 now sows 201 with 400", host.Printed());
        Assert.Contains("notice> Farm Hub: The game would not do that for the Sprout.",
            host.During(() => host.Post("robottier|900|0|202|0")));
        Assert.Contains("notice> Farm Hub: Sprout: seed saved.", host.During(() => host.Post("robottier|900|1|0|0")));
        Assert.Contains("notice> Farm Hub: That robot is gone.", host.During(() => host.Post("robottier|901|1|0|0")));
    }

    [Fact]
    public void Presets_SaveDeleteAssign_KeptInTheFile_UnreadableFileSetAside()
    {
        // The file the host left unreadable was set aside at the first read.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(host.PresetFile)!, "farm-hub.json.*.bad"));
        Assert.Contains("could not be read and was set aside", host.Started);

        host.Reload();
        // An empty id lets the store choose one, so the id is read back out of the written file by
        // pattern. The uses list ties floor f-1 to it.
        host.Post("savepreset|{\"id\":\"\",\"name\":\"Cellar crops\",\"seeds\":{\"4\":[{\"item\":201,\"keep\":1}]},\"uses\":[\"f-1\"]}");
        var saved = File.ReadAllText(host.PresetFile);
        var id = Regex.Match(saved, "\"id\": \"(p\\d+)\",\\s*\"name\": \"Cellar crops\"").Groups[1].Value;
        Assert.Contains($"\"f-1\": \"{id}\"", saved);

        // Assign stores the pots under the save's key in the file. An empty preset id sends them
        // back to their room's or floor's preset.
        Assert.Contains("notice> Farm Hub: Pots now using Cellar crops: 2.", host.During(() => host.Post($"assign|{id}|11,12")));
        // The expected text pins the file's layout: two spaces per level and \n line ends.
        Assert.Contains($"\"slot-1-farm\": {{\n      \"11\": \"{id}\",\n      \"12\": \"{id}\"", File.ReadAllText(host.PresetFile));
        Assert.Contains("Pots now using their room's or floor's preset: 1.", host.During(() => host.Post("assign||12")));

        // Deleting removes the preset from the file entirely. Text that is not a preset object is
        // refused with a notice.
        Assert.Contains("notice> Farm Hub: Preset Cellar crops deleted.", host.During(() => host.Post($"deletepreset|{id}")));
        Assert.DoesNotContain("Cellar crops", File.ReadAllText(host.PresetFile));
        Assert.Contains("notice> Farm Hub: That preset could not be read.", host.During(() => host.Post("savepreset|[1]")));
    }

    [Fact]
    public void Settings_FromTheWindow_AreWrittenBackToTheConfig()
    {
        host.Reload();
        // Each window setting is written to its config entry, and the change is applied live and
        // printed in the same summary line the start shows.
        Assert.Contains("Rotting soon now means within 6 h.", host.During(() => host.Post("rotwarn|6")));
        host.Post("robots|1");
        host.Post("frompresets|0");
        Assert.Equal(6, host.Entry("General", "RotWarnHours").BoxedValue);
        Assert.Equal(true, host.Entry("Robots", "RobotKeepStocked").BoxedValue);
        Assert.Equal(false, host.Entry("General", "TendFromPresets").BoxedValue);
        Assert.Contains("rot warning 6 h, robots kept stocked True, tend from presets False", host.Printed());

        // The shared config goes back to its defaults for the tests that follow.
        host.Post("rotwarn|12");
        host.Post("robots|0");
        host.Post("frompresets|1");
    }

    [Fact]
    public void Automation_ReplantsAutoPotsAndRefillsRobotTiersEveryFiveSeconds()
    {
        // autoReplant marks the preset for automatic replanting, and the frames below cover the
        // first read and the wait before the automation acts.
        host.UsePreset(Host.AllSeeds, autoReplant: true);
        var auto = host.During(() =>
        {
            host.Reload();
            // The automation's 5 s count from its last pass, which waits for a read cycle.
            host.Frames(8);
        });
        // The preset goes back to plain before the assertions, so later tests do not start with
        // automation on.
        host.UsePreset(Host.AllSeeds);
        Assert.Contains("notice> Farm Hub: Auto replant: planting 2 pots.", auto);
        Assert.Contains("game> pot 11 planted with 2 of seed 200", auto);
        // The robot's empty tier follows its pot size, so it gets the preset's seed for that size.
        Assert.Contains("Robots: set a new seed for 1 pot size.", auto);
        Assert.Contains("robot 900 tier 1 now sows 201 with 400", auto);
    }

    [Fact]
    public void TendGarden_FromPresets_ReplantsHarvestedPot_OrOpensThePlantScreenWithNoSeed()
    {
        host.Reload();
        host.UsePreset(Host.AllSeeds);
        var tend = host.During(() =>
        {
            // G opens the game's Tend Garden. With tend from presets on, the plug-in then plants
            // and fertilizes, and replants the harvested pot 13 once it is empty, retrying until
            // it is.
            host.Press(KeyCode.G);
            host.Frames(3);
        });
        Assert.DoesNotContain("plant screen opened", tend);
        Assert.Contains("notice> Farm Hub: Tend Garden, from your presets: Planting 2 pots. Fertilizing 2 pots.", tend);
        // The number of tries depends on how the frames fall, so only a range is matched.
        Assert.Matches("replant 13 from its preset after [2-6] tries: PlantedOne", tend);
        Assert.Contains("game> pot 13 planted with 2 of seed 202", tend);

        host.Reload();
        // When pot 13's rule keeps back all of its seed, the game's plant screen opens for that
        // pot instead.
        host.UsePreset("{\"2\":[{\"item\":200}],\"8\":[{\"item\":202,\"keep\":50}]}");
        Assert.Contains("game> plant screen opened for pot 13", host.During(() =>
        {
            host.Press(KeyCode.G);
            host.Frames(1);
        }));
    }

    [Fact]
    public void ConfigChanges_ApplyLive_LogToFileTurnsTheFileOnAndOff()
    {
        host.Reload();
        var logFile = Path.Combine(host.Folder, "BepInEx", "farm-hub.log");
        // LogToFile applies at once: a line posted while it is on reaches the file, and one posted
        // after it is turned off does not.
        host.Entry("Diagnostics", "LogToFile").SetSerializedValue("true");
        host.Post("diag|written to the file");
        host.Entry("Diagnostics", "LogToFile").SetSerializedValue("false");
        host.Post("diag|not written");
        var written = File.ReadAllText(logFile);
        Assert.Contains("page: written to the file", written);
        Assert.DoesNotContain("not written", written);

        var key = host.During(() =>
        {
            host.Entry("General", "PanelKey").SetSerializedValue("F8");
            // The new key reaches the button's label only on a later pass, so frames run before
            // the check.
            host.Frames(2.5);
        });
        Assert.Contains("key Shift+F8, rot warning 12 h", key);
        // JsText.Literal quotes the label the way the page script receives it.
        Assert.Contains("live(true," + JsText.Literal("Shift+F8") + ")", key);
        host.Entry("General", "PanelKey").SetSerializedValue("None");
    }

    [Fact]
    public void PageLife_ReadyResends_NoScriptReinstalls_WordsFollowTheLanguage()
    {
        host.Reload();
        var ready = host.During(() =>
        {
            // The page's ready resends the words, live state, catalog and HUD, since a reloaded
            // page has lost them all.
            host.Post("ready");
            host.Frames(2.5);
        });
        Assert.Contains("page script ready", ready);
        Assert.Contains("web> window.__slfarmhubWords={\"tabPots\":\"Pots\"", ready);
        Assert.Contains("live(true,", ready);
        Assert.Contains("catalog({\"kinds\":", ready);
        Assert.Contains("hud({\"ready\":true", ready);

        // Reloaded with the window open and a text field holding the keyboard: the window opens
        // again, and Escape closes it.
        host.Post("toggle");
        host.Post("focus|1");
        Assert.Contains("open({\"ready\":true", host.During(() => host.Post("ready")));
        Assert.Contains("close()", host.During(() => host.Press(KeyCode.Escape)));

        // WebView.Reload drops the script from the page, and the page's noscript makes the plug-in
        // install it again.
        WebView.Reload();
        Assert.Contains("web> [window.__slfarmhub installed", host.During(() => host.Post("noscript")));

        // Switching the game language sends that language's words and pot names on a later pass.
        // English goes back at once so that other tests stay in English.
        Host.GameConfig.Language = "zh";
        var chinese = host.During(() => host.Frames(2.5));
        Host.GameConfig.Language = "en";
        Assert.Contains("window.__slfarmhubWords={\"tabPots\":" + JsText.Literal("种植盆"), chinese);
        Assert.Contains("\"name\":" + JsText.Literal("小花盆"), chinese);
    }

    [Fact]
    public void Failures_AFailingFrameIsLoggedOnce_AFailingCommandSaysFailed()
    {
        host.Reload();
        // A null language makes every frame throw. Across several frames the failure is logged
        // only once.
        Host.GameConfig.Language = null!;
        var frames = host.During(() => host.Frames(4.5));
        Host.GameConfig.Language = "en";
        Assert.Single(Regex.Matches(frames, "update failed \\(each distinct failure reported once\\): System.NullReferenceException"));

        // A SettingChanged handler that throws makes the rotwarn command fail. The failure is
        // logged with its exception, and the player gets a notice pointing to the log.
        EventHandler diskFull = (_, _) => throw new IOException("disk full");
        host.Entry("General", "RotWarnHours").SettingChanged += diskFull;
        var command = host.During(() => host.Post("rotwarn|7"));
        host.Entry("General", "RotWarnHours").SettingChanged -= diskFull;
        Assert.Contains("page command RotWarn { Hours = 7 } failed: System.IO.IOException: disk full", command);
        Assert.Contains("notice> Farm Hub: Farm Hub failed, see BepInEx/LogOutput.log.", command);
        // With the handler removed, this puts the setting back to 12.
        host.Post("rotwarn|12");
    }
}
