/*
 * Holds every string the mod shows as static Phrase values, each an English and a Chinese text.
 * Counted values are built from a one-item Phrase and a many-items Phrase. ChoreName maps each
 * TendAction to its label. Page is an ordered list of (id, Phrase) pairs for the window, keyed by
 * short ids such as tabPots. Placeholders are indexed ({0}, {1}), so each language can put the
 * arguments in its own order, but every caller has to supply each index a text uses. All fields
 * are static readonly and are set in declaration order during type initialization. Page is a plain
 * array of pairs exposed as IReadOnlyList, so nothing in the type stops two entries from sharing
 * an id.
 */
using System;
using System.Collections.Generic;
using ExiledToolkit.Kit;

namespace FarmHub.Core;

/// <summary>
/// Every string the mod shows.
///
/// Each one is a <see cref="Phrase"/>: an English sentence and a Chinese sentence.
/// </summary>
public static class Texts
{
    /// <summary>
    /// This relative path is a const, so the interpolations in ReadFailed and Failed fold it into
    /// fixed text. Changing it here changes both messages, but not NotRead, NotSaved or Page texts,
    /// which spell the path out themselves.
    /// </summary>
    private const string Log = "BepInEx/LogOutput.log";

    /// <summary>The name a first preset is created with.</summary>
    public static readonly Phrase FirstPresetName = new("My farm", "我的农场");

    /// <summary>A new preset's name.</summary>
    public static readonly Phrase NewPresetName = new("New preset", "新预设");

    public static readonly Phrase NoGame = new("Load a game first.", "请先载入游戏。");
    /// <summary>
    /// Has a single {0} slot. NoWorld, Away and ReadFailed below are lowercase fragments with no
    /// end stop, which is the shape this slot takes. For example, filling it with Away gives "Can't
    /// manage the farm right now: you are away from home." and, in Chinese, "现在无法管理农场：你不在家中。".
    /// </summary>
    public static readonly Phrase NotReady = new("Can't manage the farm right now: {0}.", "现在无法管理农场：{0}。");
    public static readonly Phrase NoWorld = new("the game world is not loaded", "游戏世界尚未载入");
    public static readonly Phrase Away = new("you are away from home", "你不在家中");

    /// <summary>
    /// Also a lowercase fragment for NotReady's slot. Log is already folded in, so the English
    /// reads "the pots could not be read, see BepInEx/LogOutput.log", and NotReady supplies the
    /// final full stop.
    /// </summary>
    public static readonly Phrase ReadFailed = new(
        $"the pots could not be read, see {Log}", $"无法读取种植盆，详见 {Log}");

    public static readonly Phrase Gone = new("That pot is gone.", "这个种植盆已经不在了。");
    /// <summary>
    /// The English one-pot text spells out "1", but both Chinese texts are identical and keep {0},
    /// because Chinese does not inflect for number. The pot count therefore has to be passed as
    /// argument zero even when it is 1.
    /// </summary>
    public static readonly Counted Planted = new(
        new Phrase("Planting 1 pot.", "正在种植 {0} 个种植盆。"),
        new Phrase("Planting {0} pots.", "正在种植 {0} 个种植盆。"));
    /// <summary>
    /// Same shape as Planted, with a prefix that sets automatic replanting apart from a manual
    /// plant. The same rule applies: the Chinese one-pot text still needs the count as argument
    /// zero.
    /// </summary>
    public static readonly Counted AutoPlanted = new(
        new Phrase("Auto replant: planting 1 pot.", "自动补种：正在种植 {0} 个种植盆。"),
        new Phrase("Auto replant: planting {0} pots.", "自动补种：正在种植 {0} 个种植盆。"));
    /// <summary>
    /// {0} is a bare pot count. The Chinese text adds the measure word 个 after the slot, so the
    /// argument must be a plain number and not an already worded phrase.
    /// </summary>
    public static readonly Phrase NoSeedCount = new(
        "Pots with no seed left in their preset: {0}.", "预设中没有可用种子的种植盆：{0} 个。");

    /// <summary>
    /// Takes a bare count in {0}, like NoSeedCount. The Chinese again appends 个, so only a number
    /// belongs in the slot.
    /// </summary>
    public static readonly Phrase GameRefused = new(
        "Pots the game refused: {0}.", "游戏拒绝的种植盆：{0} 个。");

    /// <summary>
    /// {0} is the pot and {1} is what gets planted. English names {1} first and Chinese names {0}
    /// first, which is why the slots are indexed. Given arguments A and B, English reads "Planting
    /// B in the A." and Chinese reads "正在A中种植B。".
    /// </summary>
    public static readonly Phrase PlantedOne = new(
        "Planting {1} in the {0}.", "正在{0}中种植{1}。");
    /// <summary>
    /// Has no slot, unlike NotEmpty below, which names one pot.
    /// </summary>
    public static readonly Phrase NothingToPlant = new(
        "No empty pots to plant.", "没有可种植的空种植盆。");
    /// <summary>
    /// In English {0} follows "The", so the argument is a pot's name without an article of its own.
    /// </summary>
    public static readonly Phrase NotEmpty = new("The {0} is not empty.", "{0}不是空的。");
    /// <summary>
    /// The Chinese text quotes the tab as 「种植盆」, which is the Chinese label of the tabPots entry in
    /// Page. If that tab is renamed, this text has to be changed to match.
    /// </summary>
    public static readonly Phrase NoPreset = new(
        "The {0} has no planting preset. Pick one in the Pots tab.",
        "{0}没有种植预设。请在「种植盆」页选择一个。");
    /// <summary>
    /// {0} is the pot and {1} is the preset's name. English puts the name in parentheses, and
    /// Chinese wraps it in the 「」 quotes used for preset names elsewhere in this class.
    /// </summary>
    public static readonly Phrase NoSeedFor = new(
        "No seed left for the {0} (preset {1}).", "{0}没有可用的种子（预设「{1}」）。");
    /// <summary>
    /// A Counted value like Planted: the English one-pot text says "1", and both Chinese texts are
    /// the same and keep {0}.
    /// </summary>
    public static readonly Counted Fertilizing = new(
        new Phrase("Fertilizing 1 pot.", "正在为 {0} 个种植盆追肥。"),
        new Phrase("Fertilizing {0} pots.", "正在为 {0} 个种植盆追肥。"));
    /// <summary>
    /// {0} is a bare count of pots, with 个 appended in Chinese, as in NoSeedCount.
    /// </summary>
    public static readonly Phrase NoFertCount = new(
        "Pots with no fertilizer left in their preset: {0}.", "预设中没有可用肥料的种植盆：{0} 个。");
    /// <summary>
    /// Has no slot. It names growing pots only, so empty or ripe pots are not what it reports on.
    /// </summary>
    public static readonly Phrase NothingToFertilize = new(
        "No growing pot is waiting for fertilizer.", "没有等待追肥的生长中种植盆。");

    /// <summary>
    /// Only punctuation joins the two caller-supplied parts. The Chinese form switches to a
    /// full-width colon and full stop, so the parts are given without punctuation of their own.
    /// </summary>
    public static readonly Phrase Tending = new(
        "{0}: {1}.", "{0}：{1}。");
    /// <summary>
    /// 「巡园」 is the Chinese name for Tend Garden throughout this class: TendAllRefused, the
    /// FromPresets texts and the keyTend and gTwice entries in Page use it too. A new wording has
    /// to be changed in all of them.
    /// </summary>
    public static readonly Phrase TendingAll = new("Tend Garden sent.", "已开始「巡园」。");
    public static readonly Phrase TendAllRefused = new(
        "The game would not start Tend Garden.", "游戏没有开始「巡园」。");
    /// <summary>
    /// {0} is a single pot's name, read after "The" as in NotEmpty.
    /// </summary>
    public static readonly Phrase NothingToTend = new("The {0} needs nothing right now.", "{0}现在不需要照料。");
    /// <summary>
    /// {0} is a pot's name. In Chinese it sits inside 对…的操作 with no article, so the same argument
    /// serves both languages.
    /// </summary>
    public static readonly Phrase Refused = new(
        "The game would not do that for the {0}.", "游戏拒绝了对{0}的操作。");

    /// <summary>
    /// The count here is of pot sizes, not pots. As in Planted, the English singular fixes "1",
    /// while both Chinese texts keep {0}.
    /// </summary>
    public static readonly Counted RobotsSwitched = new(
        new Phrase("Robots: set a new seed for 1 pot size.", "机器人：已为 {0} 种大小的种植盆换了种子。"),
        new Phrase("Robots: set a new seed for {0} pot sizes.", "机器人：已为 {0} 种大小的种植盆换了种子。"));
    /// <summary>
    /// Also counts pot sizes. Both Chinese texts are identical and need the number as argument
    /// zero.
    /// </summary>
    public static readonly Counted RobotsOutOfSeeds = new(
        new Phrase("Robots: out of seeds for 1 pot size.", "机器人：{0} 种大小的种植盆没有种子了。"),
        new Phrase("Robots: out of seeds for {0} pot sizes.", "机器人：{0} 种大小的种植盆没有种子了。"));
    public static readonly Phrase RobotGone = new("That robot is gone.", "这台机器人已经不在了。");

    /// <summary>One planter robot's label.</summary>
    public static readonly Phrase RobotNumber = new("Robot {0}", "机器人 {0}");

    /// <summary>
    /// {0} heads the sentence before a colon in both languages, so the argument is a label that
    /// stands on its own.
    /// </summary>
    public static readonly Phrase RobotTierSet = new("{0}: seed saved.", "{0}：种子已保存。");

    /// <summary>
    /// The Chinese text gives a translated name. Failed below keeps the English name "Farm Hub"
    /// inside its Chinese sentence.
    /// </summary>
    public static readonly Phrase Source = new("Farm Hub", "农场中心");
    /// <summary>
    /// Built by interpolating the const Log, so the path appears word for word in both languages.
    /// </summary>
    public static readonly Phrase Failed = new(
        $"Farm Hub failed, see {Log}.", $"Farm Hub 出错，详见 {Log}。");

    /// <summary>
    /// These six chore labels are the same instances that Page lists under tHarvest through tWater,
    /// so editing one changes both the chore text and the window text. They must stay declared
    /// above Page: static fields initialize in textual order, and moving Page above them would fill
    /// those entries with null.
    /// </summary>
    public static readonly Phrase Harvest = new("Harvest", "收获");
    public static readonly Phrase Clear = new("Clear withered crop", "清除枯萎作物");
    public static readonly Phrase Uproot = new("Uproot poor crop", "拔除劣质作物");
    public static readonly Phrase Pests = new("Remove Pests", "除虫");
    public static readonly Phrase Weeds = new("Remove Weeds", "除草");
    public static readonly Phrase Water = new("Water", "浇水");

    /// <summary>
    /// Maps each of the six named TendAction values to its label with a switch. Any other value,
    /// including an integer cast to TendAction, throws ArgumentOutOfRangeException and does not
    /// return a fallback. Adding a chore to the enum therefore needs a new arm here as well.
    /// </summary>
    public static Phrase ChoreName(TendAction action) => action switch
    {
        TendAction.Harvest => Harvest,
        TendAction.Clear => Clear,
        TendAction.Uproot => Uproot,
        TendAction.Pests => Pests,
        TendAction.Weeds => Weeds,
        TendAction.Water => Water,
        _ => throw new ArgumentOutOfRangeException(nameof(action), action, "unknown chore")
    };

    /// <summary>
    /// {0} is the preset's name. The Chinese text wraps it in 「」, so the name is passed bare.
    /// </summary>
    public static readonly Phrase PresetSaved = new("Preset {0} saved.", "预设「{0}」已保存。");
    /// <summary>
    /// Same slot and quoting as PresetSaved.
    /// </summary>
    public static readonly Phrase PresetDeleted = new("Preset {0} deleted.", "预设「{0}」已删除。");
    public static readonly Phrase PresetBad = new(
        "That preset could not be read.", "无法读取该预设。");
    /// <summary>
    /// The argument order is the reverse of the English reading order: {0} is the pot count, which
    /// comes last, and {1} is the preset name. With arguments 3 and A, English reads "Pots now
    /// using A: 3." and Chinese reads "现在使用「A」的种植盆：3 个。".
    /// </summary>
    public static readonly Phrase AssignedOwn = new(
        "Pots now using {1}: {0}.", "现在使用「{1}」的种植盆：{0} 个。");
    /// <summary>
    /// Has only the count slot, because pots reset to the default follow their room's or floor's
    /// preset rather than a named one.
    /// </summary>
    public static readonly Phrase AssignedDefault = new(
        "Pots now using their room's or floor's preset: {0}.", "现在使用所在房间或楼层预设的种植盆：{0} 个。");

    /// <summary>
    /// Ties per-pot choices to an existing save. The noSaveYet entry in Page gives the shorter form
    /// of the same advice.
    /// </summary>
    public static readonly Phrase NoSave = new(
        "Pot choices are kept per save, and this game has no save yet. Save the game first.",
        "种植盆的预设选择按存档保存，而这局游戏还没有存档。请先保存游戏。");
    /// <summary>
    /// Paired with NotSaved. A failed read leaves nothing changed, while a failed write, below,
    /// keeps the change in memory until the game closes. The file names and log path are written
    /// out literally here, not taken from Log.
    /// </summary>
    public static readonly Phrase NotRead = new(
        "farm-hub.json could not be read, so nothing was changed. Try again, or see BepInEx/LogOutput.log.",
        "无法读取 farm-hub.json，所以没有做任何更改。请再试一次，或查看 BepInEx/LogOutput.log。");
    public static readonly Phrase NotSaved = new(
        "farm-hub.json could not be written, so the change lasts until the game is closed. See BepInEx/LogOutput.log.",
        "无法写入 farm-hub.json，更改只在关闭游戏前有效。详见 BepInEx/LogOutput.log。");

    /// <summary>
    /// {0} is a number of hours, followed by " h" in English and 小时 in Chinese. The argument
    /// carries no unit of its own.
    /// </summary>
    public static readonly Phrase RotWarnSet = new(
        "Rotting soon now means within {0} h.", "「快腐烂」现在表示 {0} 小时内。");
    /// <summary>
    /// The on state, paired with RobotsOff. Both describe the same switch, which the keepStocked
    /// and keepNote entries in Page label.
    /// </summary>
    public static readonly Phrase RobotsOn = new(
        "When a seed you picked for a robot runs out, Farm Hub now switches the robot to the next seed in the preset.",
        "你为机器人选的种子用完时，Farm Hub 现在会换成预设中的下一种种子。");
    /// <summary>
    /// The on state of the setting whose off state is FromPresetsOff.
    /// </summary>
    public static readonly Phrase FromPresetsOn = new(
        "Tend Garden will also replant, plant and fertilize from your presets.",
        "「巡园」也会按你的预设补种、种植和追肥。");
    public static readonly Phrase FromPresetsOff = new(
        "Tend Garden works like it normally does again.", "「巡园」恢复正常效果。");
    /// <summary>
    /// Ends with a colon in both languages, so it reads as a heading for the text that follows it.
    /// </summary>
    public static readonly Phrase FromPresetsDone = new(
        "Tend Garden, from your presets:", "「巡园」，按你的预设：");
    /// <summary>
    /// The off counterpart of RobotsOn. The two are worded as mirror sentences so that either one
    /// reports the setting's new state.
    /// </summary>
    public static readonly Phrase RobotsOff = new(
        "When a seed you picked for a robot runs out, Farm Hub no longer switches the robot to another seed.",
        "你为机器人选的种子用完时，Farm Hub 不再换成别的种子。");

    /// <summary>
    /// The window's text, by id.
    /// </summary>
    public static readonly IReadOnlyList<(string Id, Phrase Text)> Page = new (string, Phrase)[]
    {
        ("tabPots", new Phrase("Pots", "种植盆")),
        ("tabPresets", new Phrase("Planting presets", "种植预设")),
        ("tabRobots", new Phrase("Robots", "机器人")),
        ("tabSettings", new Phrase("Settings", "设置")),

        ("sumPots", new Phrase("{0} pots", "{0} 个种植盆")),
        ("cEmpty", new Phrase("{0} empty", "{0} 个空盆")),
        ("plantAll", new Phrase("Plant empty ({0})", "种植空盆（{0}）")),
        ("fertAll", new Phrase("Fertilize ({0})", "追肥（{0}）")),
        ("tendAll", new Phrase("Tend all ({0})", "全部照料（{0}）")),

        ("tHarvest", Harvest),
        ("tClear", Clear),
        ("tUproot", Uproot),
        ("tPests", Pests),
        ("tWeeds", Weeds),
        ("tWater", Water),

        ("fAll", new Phrase("All", "全部")),
        ("fEmpty", new Phrase("Empty", "空盆")),

        ("noMatch", new Phrase("No pot matches these filters.", "没有符合筛选条件的种植盆。")),

        ("floor", new Phrase("Floor {0}", "{0} 楼")),
        ("here", new Phrase("your floor", "你所在楼层")),
        ("otherRoom", new Phrase("Elsewhere", "其他位置")),
        ("nPots", new Phrase("{0} pots", "{0} 个种植盆")),
        ("onePot", new Phrase("1 pot", "1 个种植盆")),

        ("stEmpty", new Phrase("Empty", "空")),
        ("stGrowing", new Phrase("Growing", "生长中")),
        ("stRipe", new Phrase("Ripe", "成熟")),
        ("stWithered", new Phrase("Withered", "枯萎")),
        ("stPoor", new Phrase("Poor", "劣质")),
        ("pPests", new Phrase("Pests", "虫害")),
        ("pWeeds", new Phrase("Weeds", "杂草")),
        ("pDry", new Phrase("Dry", "缺水")),
        ("pDark", new Phrase("Too dark", "光照不足")),
        ("pBright", new Phrase("Too bright", "光照过强")),
        ("pCold", new Phrase("Too cold", "温度过低")),
        ("pFeed", new Phrase("Needs fertilizer today", "今天需要追肥")),
        ("toRipe", new Phrase("{0} to ripe", "{0}后成熟")),
        ("beforeRot", new Phrase("{0} before it rots", "{0}后腐烂")),
        ("rotSoon", new Phrase("Rotting soon", "快腐烂")),
        ("noRot", new Phrase("Does not rot", "不会腐烂")),
        ("hours", new Phrase("{0} h", "{0} 小时")),
        ("noFert", new Phrase("No fertilizer", "无肥料")),
        ("robot", new Phrase("Robot", "机器人")),
        ("queued", new Phrase("Queued", "已排队")),
        ("unpowered", new Phrase("No power", "未通电")),

        ("nextShort", new Phrase("Next: {0} x{1}", "下次：{0} x{1}")),
        ("nextNone", new Phrase("No seed left in the preset", "预设中没有可用的种子")),
        ("noPreset", new Phrase("No preset", "无预设")),
        ("plant", new Phrase("Plant", "种植")),
        ("fertilize", new Phrase("Fertilize", "追肥")),
        ("fromPot", new Phrase("Picked for this pot", "为该种植盆单独选择")),
        ("fromRoom", new Phrase("From its room", "来自所在房间")),
        ("fromFloor", new Phrase("From its floor", "来自所在楼层")),
        ("fromAll", new Phrase("From the preset used everywhere", "来自用于所有地方的预设")),
        ("useDefault", new Phrase("Room or floor preset", "房间或楼层预设")),
        ("empty", new Phrase("No pots placed at home yet.", "家里还没有放置种植盆。")),
        ("needsYou", new Phrase("Needs you", "需要你处理")),
        ("allFine", new Phrase("Nothing needs you right now.", "现在没有需要你处理的事。")),

        ("size", new Phrase("Size", "大小")),
        ("light", new Phrase("Light +{0}", "光照 +{0}")),
        ("heat", new Phrase("Heat +{0}", "温度 +{0}")),
        ("power", new Phrase("Needs power", "需要通电")),
        ("faster", new Phrase("Grows {0}% faster", "生长加快 {0}%")),
        ("bonus", new Phrase("Bonus", "加成")),
        ("none", new Phrase("None", "无")),
        ("timing", new Phrase("Timing", "时间")),
        ("state", new Phrase("State", "状态")),
        ("ripeIn", new Phrase("Ripe in", "成熟还需")),
        ("rotIn", new Phrase("Rots in", "腐烂还需")),
        ("grown", new Phrase("Grown", "已生长")),
        ("fertWord", new Phrase("Fertilizer", "肥料")),
        ("fertNext", new Phrase("Next fertilizer", "下次追肥")),
        ("nextPlanting", new Phrase("Next planting", "下次种植")),
        ("nextBadge", new Phrase("next", "下次")),

        ("nSeeds", new Phrase("{0} seeds", "{0} 个种子")),
        ("keepN", new Phrase("keep {0}", "保留 {0}")),
        ("plantNote", new Phrase(
            "Plants the first seed on the list that you have more of than you keep.",
            "按顺序种植第一种数量超过保留数的种子。")),
        ("noSaveYet", new Phrase(
            "Save the game once to pick presets per pot.", "保存一次游戏后即可为每个种植盆选择预设。")),
        ("confirm", new Phrase("Sure?", "确定？")),

        ("newPreset", new Phrase("New preset", "新建预设")),
        ("name", new Phrase("Name", "名称")),
        ("save", new Phrase("Save", "保存")),
        ("delete", new Phrase("Delete", "删除")),
        ("unsaved", new Phrase("Unsaved changes", "有未保存的更改")),
        ("presetsHead", new Phrase("Presets", "预设")),
        ("usedNowhere", new Phrase("Not used yet", "尚未使用")),
        ("seedsBySize", new Phrase("Seeds by pot size", "按盆大小设置种子")),
        ("seedNote", new Phrase(
            "Plants the first seed on the list that you have more of than you keep.",
            "按顺序种植第一种数量超过保留数的种子。")),
        ("szSmall", new Phrase("Small pots", "小种植盆")),
        ("szMedium", new Phrase("Medium pots", "中种植盆")),
        ("szLarge", new Phrase("Large pots", "大种植盆")),
        ("tierCap", new Phrase("{0}-slot pots", "{0} 格种植盆")),
        ("keep", new Phrase("keep", "保留")),
        ("tooBig", new Phrase("Too big for this pot", "对这个种植盆太大")),
        ("addSeed", new Phrase("+ Add seed", "+ 添加种子")),
        ("search", new Phrase("Search", "搜索")),
        ("more", new Phrase("{0} more. Search to narrow the list.", "还有 {0} 个，请搜索以缩小范围。")),
        ("nothingToAdd", new Phrase(
            "Nothing to add. Search for a seed you do not have yet.", "没有可添加的。请搜索你还没有的种子。")),

        ("ferts", new Phrase("Fertilizer order", "肥料顺序")),
        ("fertNote", new Phrase(
            "A crop without its own order below gets the first of these you have.",
            "下方没有单独顺序的作物，使用其中你拥有的第一种。")),
        ("noFerts", new Phrase("None: crops are planted without fertilizer.", "无：作物种植时不追肥。")),
        ("addFert", new Phrase("Add:", "添加：")),
        ("owned", new Phrase("{0} owned", "拥有 {0}")),
        ("perCrop", new Phrase("Fertilizer per crop", "按作物设置肥料")),
        ("perCropNote", new Phrase(
            "A crop listed here uses its own order first.", "列在这里的作物优先使用自己的顺序。")),
        ("colCrop", new Phrase("Crop", "作物")),
        ("colOrder", new Phrase("Fertilizer, in order", "肥料（按顺序）")),
        ("colOut", new Phrase("When none are left", "都用完时")),
        ("colTime", new Phrase("Grow time", "生长时间")),
        ("woPreset", new Phrase("Preset order", "预设顺序")),
        ("woNone", new Phrase("None", "不追肥")),
        ("never", new Phrase("Never fertilize", "从不追肥")),
        ("addCrop", new Phrase("+ Add crop", "+ 添加作物")),
        ("skipUnsuitable", new Phrase("Skip crops the pot cannot grow", "跳过种植盆无法种植的作物")),
        ("skipNote", new Phrase(
            "Seeds whose crop needs more light or heat than the pot gives are skipped.",
            "需要的光照或温度超过种植盆所能提供的种子会被跳过。")),

        ("fertilizeOn", new Phrase("Fertilize when planting", "种植时追肥")),
        ("fertilizeNote", new Phrase(
            "Uses the fertilizer order above.", "使用上面的肥料顺序。")),
        ("autoReplant", new Phrase("Auto replant empty pots", "空盆自动补种")),
        ("autoNote", new Phrase(
            "Plants an empty pot from this preset on its own, as if you pressed Plant.",
            "会像按下「种植」一样，自动按此预设为空盆种植。")),
        ("usedFor", new Phrase("Used for", "用于")),
        ("useAll", new Phrase("Everywhere", "所有地方")),
        ("usedNote", new Phrase(
            "A pot uses the preset chosen under \"This pot\" first, then its room's, then its floor's, then the one used everywhere.",
            "种植盆先用「这个种植盆」中选的预设，其次是所在房间、所在楼层，最后是用于所有地方的预设。")),
        ("willDo", new Phrase("What this preset does", "此预设会怎样种植")),
        ("plantingsLeft", new Phrase("{0} plantings left", "还能种 {0} 次")),
        ("ok", new Phrase("OK", "充足")),
        ("low", new Phrase("Low", "偏少")),
        ("out", new Phrase("Out", "用完")),
        ("planNote", new Phrase(
            "Plantings left counts only the seeds above the keep counts. OK means you have enough to plant every pot twice.",
            "「还能种」只计算超过保留数的种子。「充足」表示够每个种植盆种两轮。")),
        ("nextBySize", new Phrase("Next crop for each size", "各大小的下一种作物")),
        ("nothingLeft", new Phrase("No seed left", "没有种子了")),
        ("seedOut", new Phrase(
            "{0}: not enough seeds, so it is skipped.", "{0}：种子不够，会被跳过。")),
        ("noPotsUse", new Phrase("No pot uses this preset yet.", "还没有种植盆使用此预设。")),

        ("keepStocked", new Phrase("Keep robots stocked", "保持机器人补给")),
        ("keepNote", new Phrase(
            "When a seed you picked for a robot runs out, switch it to the next seed in the preset for the robot's floor.",
            "你为机器人选的种子用完时，换成机器人所在楼层预设中的下一种种子。")),
        ("noRobots", new Phrase("No planter robots at home.", "家里没有种植机器人。")),
        ("battery", new Phrase("Battery {0}%", "电量 {0}%")),
        ("working", new Phrase("Working", "工作中")),
        ("robotOff", new Phrase("Switched off", "已关闭")),
        ("colSize", new Phrase("Size", "大小")),
        ("colSeed", new Phrase("Seed now", "当前种子")),
        ("noSeed", new Phrase("No seed", "无种子")),
        ("sizeSeeds", new Phrase("Seeds by pot size", "按盆大小的种子")),
        ("sizeSeedsNote", new Phrase(
            "The robot plants the seeds listed for this pot size in the preset for its floor, in that order, with the preset's fertilizer.",
            "机器人会按顺序种植所在楼层预设中为这种盆大小列出的种子，并使用该预设的肥料。")),
        ("followSeeds", new Phrase(
            "Uses the seeds for this pot size from preset {0}: {1}",
            "使用预设「{0}」中这种盆大小的种子：{1}")),
        ("followNone", new Phrase(
            "Preset {0} has no seeds for this pot size, so the robot plants nothing here. Add some on the Planting presets tab.",
            "预设「{0}」没有这种盆大小的种子，所以机器人在这里什么都不种。请在「种植预设」页添加。")),
        ("followOut", new Phrase(
            "Preset {0} is out of seeds for this pot size: {1}",
            "预设「{0}」中这种盆大小的种子都用完了：{1}")),
        ("pickedNote", new Phrase(
            "You picked this seed, so the robot doesn't use the preset's seeds for this pot size. To go back to them, press Change and pick \"Seeds by pot size\".",
            "这是你选的种子，所以机器人在这种盆大小不用预设的种子。要改回来，请点「更改」并选择「按盆大小的种子」。")),
        ("change", new Phrase("Change", "更改")),
        ("cancel", new Phrase("Cancel", "取消")),
        ("seed", new Phrase("Seed", "种子")),

        ("stockHead", new Phrase("Seeds and fertilizer", "种子和肥料")),
        ("stockNote", new Phrase(
            "How many pots of each size you can fill with what you have, not counting what you keep.",
            "你现有的种子和肥料（不算保留的部分）够种每种大小的多少个种植盆。")),
        ("colItem", new Phrase("Item", "物品")),
        ("colHave", new Phrase("Have", "拥有")),
        ("comingUp", new Phrase("Next 48 hours", "未来 48 小时")),
        ("nothingSoon", new Phrase(
            "Nothing ripens or rots in the next 48 hours.", "未来 48 小时内没有作物成熟或腐烂。")),
        ("rotWarn", new Phrase("Rotting soon means within", "「快腐烂」表示在以下时间内")),
        ("rotWarnNote", new Phrase(
            "Pots this close to rotting are marked red and counted on the plant button.",
            "这么快就要腐烂的种植盆会标红，并计入植物按钮上的数字。")),

        ("hotkey", new Phrase("Hotkey", "按键")),
        ("keyOpen", new Phrase("{0} opens and closes this window.", "按 {0} 打开或关闭此窗口。")),
        ("keyNone", new Phrase(
            "No key is set. Use the plant button on the left of the screen.",
            "未设置按键。请使用屏幕左侧的植物按钮。")),
        ("presetFile", new Phrase(
            "Presets are kept in BepInEx/config/farm-hub.json, shared by every save.",
            "预设保存在 BepInEx/config/farm-hub.json，所有存档共用。")),
        ("escClose", new Phrase("Esc to close", "Esc 关闭")),

        ("fNeeds", new Phrase("Needs you", "需要你处理")),
        ("fGrowing", new Phrase("Growing", "生长中")),
        ("cNeed", new Phrase("{0} need you", "{0} 个需要你处理")),
        ("keyTend", new Phrase("Tend Garden (game)", "「巡园」（游戏）")),
        ("keyThis", new Phrase("this window", "此窗口")),

        ("nJobs", new Phrase("{0} jobs", "{0} 项")),
        ("todoCare", new Phrase("Clear, weed or water", "清理、除草或浇水")),
        ("todoSpot", new Phrase("Bad spot", "位置不佳")),
        ("todoPlant", new Phrase("Plant empty pots", "种植空盆")),
        ("inHours", new Phrase("in {0}", "{0}后")),
        ("readyPill", new Phrase("Ripens", "成熟")),
        ("rotsPill", new Phrase("Rots", "腐烂")),

        ("tendNote", new Phrase(
            "Harvests, clears, weeds and waters like the game's Tend Garden, then plants and fertilizes from your presets.",
            "像游戏的「巡园」一样收获、清理、除草和浇水，然后按你的预设种植和追肥。")),
        ("backNeeds", new Phrase("Needs you", "需要你处理")),

        ("thisPot", new Phrase("This pot", "这个种植盆")),
        ("afterHarvest", new Phrase("After harvest", "收获之后")),
        ("szS", new Phrase("S", "小")),
        ("szM", new Phrase("M", "中")),
        ("szL", new Phrase("L", "大")),
        ("keysHead", new Phrase("Keys", "按键")),
        ("warnHead", new Phrase("Warnings", "提醒")),
        ("otherHead", new Phrase("Other", "其他")),
        ("gTwice", new Phrase(
            "G opens this window and also runs the game's Tend Garden. Set PanelKeyShift to true to open it with Shift+G instead.",
            "G 会打开此窗口，同时也会触发游戏的「巡园」。将 PanelKeyShift 设为 true 后改用 Shift+G 打开。")),

        ("tip", new Phrase("Your pots: ripe crops, problems and planting", "你的种植盆：成熟作物、问题和种植")),
        ("fromPresets", new Phrase("from presets", "按预设")),

        ("hNextTend", new Phrase("Next Tend:", "下次巡园：")),
        ("hChores", new Phrase("{0} chores", "{0} 项")),
        ("hStamina", new Phrase("{0} of {1} stamina", "体力 {0}/{1}")),
        ("hThen", new Phrase("then plant {0}, fertilize {1}", "然后种植 {0}、追肥 {1}")),
        ("hShow", new Phrase("Show", "显示")),
        ("hNeeds", new Phrase("Needs you ({0})", "需要你处理（{0}）")),
        ("hAll", new Phrase("All ({0})", "全部（{0}）")),
        ("hMore", new Phrase("+ {0} more growing", "还有 {0} 株生长中")),
        ("hEmptyHead", new Phrase("Empty pots: plant from your presets", "空盆 · 按你的预设种植")),
        ("hGrowingHead", new Phrase("Growing: ripe soonest", "生长中 · 即将成熟")),
        ("hEmptyPot", new Phrase("Empty pot", "空盆")),
        ("hPlantSeed", new Phrase("plant {0}", "种植{0}")),
        ("hNoSeed", new Phrase("no seed", "没有种子")),
        ("hSeeds", new Phrase("{0} seeds", "{0} 颗种子")),
        ("hRotsIn", new Phrase("rots in {0}", "{0}后腐烂")),
        ("hThenCrop", new Phrase("then", "然后")),
        ("hClean", new Phrase("Clean up", "清理")),
        ("hNeedsFert", new Phrase("needs fertilizer", "需要追肥")),
        ("hThenHead", new Phrase("Then, from your presets", "然后，按你的预设")),
        ("hReplant", new Phrase("Replant", "补种")),
        ("hPlantEmpty", new Phrase("Plant empty pots", "种植空盆")),

        ("hShort", new Phrase(
            "Not enough stamina for every chore, so some will wait.",
            "体力不够做完所有事，剩下的之后再做。")),
        ("hNoSeedFor", new Phrase("No seed left for {0}", "{0}没有可用的种子")),
        ("hNoSeedMore", new Phrase("No seed left for {0} and {1} more", "{0}及另外 {1} 个种植盆没有可用的种子")),
        ("hIdle", new Phrase("Nothing to tend right now.", "现在没有需要照料的。")),
    };
}
