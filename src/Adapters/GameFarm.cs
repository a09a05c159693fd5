/*
 * Connects the game's running farm to the plugin's IFarmGame. Each action method finds the loaded
 * game and the target pot, calls the game's own handler inside Press, and logs whether the action
 * now sits in the game's action queue. An exception in any action is reported once and turns into
 * a false answer. Reads are built as resumable steps: CatalogSteps waits for the icon scan, then
 * turns the config tables into a FarmCatalog, yielding often so a SlicedJob can spread the work
 * across frames. Guarded readers return null, zero, false or true on failure. Caches of area
 * names, robot names and unsuitable crops are kept per world and save.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;
using ExiledToolkit.Game;
using ExiledToolkit.Kit;
using ExiledToolkit.Web;
using FarmHub.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.Battle.Show;
using UnityEngine;

namespace FarmHub.Adapters;

internal sealed partial class GameFarm : IFarmGame
{
    /// <summary>
    /// Game action id for planting; checked with HasActionInQueue to mark a pot as pending and to
    /// tag the planting log line.
    /// </summary>
    private const int PlantAction = 1610;
    /// <summary>
    /// Game action id for fertilizing; used only to tag the fertilize log line with its queue
    /// status.
    /// </summary>
    private const int FertilizeAction = 1611;
    /// <summary>
    /// Item Category values that CatalogSteps uses to sort item rows into seeds and fertilizers in
    /// a single pass.
    /// </summary>
    private const int SeedCategory = 10;
    private const int FertilizerCategory = 11;
    /// <summary>
    /// Number of sow-preset tiers per robot; ReadRobot reads tiers 0 to 2, and SetRobotTier rejects
    /// anything outside that range.
    /// </summary>
    private const int RobotTiers = 3;

    // Game numbers meet in hours (the designer's unit) and seconds.
    private const float SecondsPerHour = 3600f;

    private const float SuitabilitySeconds = 30f;

    /// <summary>
    /// Mask applied to the raw anomaly flags in ReadPot, so bits outside these seven problems never
    /// reach Pot.Problems.
    /// </summary>
    private const Problems KnownProblems = Problems.Pests | Problems.Weeds
        | Problems.Dry | Problems.TooDark | Problems.TooBright
        | Problems.TooCold | Problems.NeedsFeed;
    /// <summary>
    /// Time budget of one slice, converted once into stopwatch ticks in SliceTicks.
    /// </summary>
    private const double SliceMilliseconds = 0.5;
    /// <summary>
    /// CatalogSteps yields once every 64 table rows scanned, counted across all of its table scans
    /// together.
    /// </summary>
    private const int RowsPerStep = 64;
    private const int CropsPerStep = 4;
    /// <summary>
    /// Upper bound on the number of pots AddShowIds looks up in one call.
    /// </summary>
    private const int ShowIdsPerStep = 16;
    /// <summary>
    /// Prefix for the log line when no icon index is available; the failure message is appended to
    /// it.
    /// </summary>
    private const string NoIconsNote = "no web icons, crops and items will show letters instead: ";

    /// <summary>
    /// Budget in stopwatch ticks: with a Frequency of 10,000,000 per second, 0.5 * 10,000,000 /
    /// 1000 gives 5,000 ticks.
    /// </summary>
    private static readonly long SliceTicks = (long)(SliceMilliseconds * Stopwatch.Frequency / 1000d);
    private static readonly Func<bool> NeverSpent = () => false;
    /// <summary>
    /// Shared instances, so no new result object or empty set is allocated on each use; NoCrops is
    /// shared, so adding to it would change it for every holder.
    /// </summary>
    private static readonly FarmRead NoGameRead = new FarmRead.NoGame();
    private static readonly HashSet<int> NoCrops = new HashSet<int>();

    private readonly Action<string> _log;
    /// <summary>
    /// True once the current timestamp reaches _sliceEndsAt, so moving _sliceEndsAt forward starts
    /// a new slice.
    /// </summary>
    private readonly Func<bool> _isSliceSpent;

    /// <summary>
    /// Stopwatch timestamp at which the current slice ends; only _isSliceSpent reads it.
    /// </summary>
    private long _sliceEndsAt;

    /// <summary>
    /// The icon scan in progress; AreIconsIn clears it once the result has been taken, after which
    /// only _icons remains.
    /// </summary>
    private Task<(IconIndex, string)>? _iconScan;
    /// <summary>
    /// Once set, AreIconsIn answers true at once and starts no new scan.
    /// </summary>
    private IconIndex? _icons;
    private (nint, bool) _catalogKey;
    private FarmCatalog? _catalog;
    private SlicedJob? _build;
    private (nint, bool) _buildKey;
    /// <summary>
    /// Written only by CatalogSteps after its last step, together with _builtCropRows, so no
    /// half-built catalog is ever stored here.
    /// </summary>
    private FarmCatalog? _built;
    /// <summary>
    /// When set, CatalogSteps blocks on the icon scan instead of yielding false while it waits.
    /// </summary>
    private bool _isSyncRead;
    /// <summary>
    /// The read in progress; RestartRead drops it so the next read starts from scratch.
    /// </summary>
    private ReadRun? _read;
    /// <summary>
    /// The world pointer and save key that the memo caches belong to; KeepMemoFor clears them when
    /// either one changes.
    /// </summary>
    private (nint World, string? Save) _memoKey;
    /// <summary>
    /// Operation names already logged by ReportOnce.
    /// </summary>
    private readonly HashSet<string> _reportedFailures = new HashSet<string>();
    private List<Config_Plant> _cropRows = new List<Config_Plant>();
    private Dictionary<int, Config_Plant> _cropRowsById = new Dictionary<int, Config_Plant>();
    private List<Config_Plant> _builtCropRows = new List<Config_Plant>();
    /// <summary>
    /// Area id to display name, kept across reads of the same save; an empty string stands for an
    /// area with no readable name.
    /// </summary>
    private readonly Dictionary<int, string> _areaNames = new Dictionary<int, string>();
    /// <summary>
    /// Caches misses as null too, so a config id without a Player row is looked up only once.
    /// </summary>
    private readonly Dictionary<int, string?> _robotNames = new Dictionary<int, string?>();
    /// <summary>
    /// Cleared together with _areaNames whenever the world or the save changes.
    /// </summary>
    private readonly Dictionary<(long, int), (float, HashSet<int>)> _unsuitable
        = new Dictionary<(long, int), (float, HashSet<int>)>();

    public GameFarm(Action<string> log)
    {
        _log = log;
        _isSliceSpent = () => Stopwatch.GetTimestamp() >= _sliceEndsAt; // fixed delegate, no closure or group per pot
    }
    /// <summary>
    /// Only drops the current run; the catalog, icons and memo caches are left as they are.
    /// </summary>
    public void RestartRead()
    {
        _read = null;
    }

    public bool Plant(long potId, int plantId, int seedCount, int seedItemId, int fertId)
        => Press("plant", () =>
        {
            var game = LoadedGame();
            if (game is null || FindPot(game.Value.Agents, potId) is null) return false;
            // The game handler takes the fertilizer id before the seed item id, the reverse of
            // this method's parameters.
            game.Value.Role.OnPlantPanelStartPlant(potId, plantId, seedCount, fertId, seedItemId);
            // Returns true as soon as the handler has run; the log suffix shows whether the action
            // actually reached the queue.
            _log($"lined up planting pot {potId} with {seedCount} of seed {seedItemId}, fertilizer {fertId}{Queued(game.Value, PlantAction, potId)}");
            return true;
        });

    /// <summary>
    /// Re-checks a pot just before acting: it must exist and be empty, have no robot claim, and
    /// have no pending plant, pending fertilizer work or queued PlantAction from the leading role.
    /// Any exception reads as not plantable.
    /// </summary>
    public bool IsStillPlantable(long potId)
    {
        try
        {
            var game = LoadedGame();
            var pot = game is null ? null : FindPot(game.Value.Agents, potId);
            var plant = pot is null ? null : PlantOf(pot);
            if (game is null || plant is null || StateOf(plant._State) != PotState.Empty)
                return false;
            var world = game.Value.World;
            var claims = world._PlantChoreManager?._claims;
            // A claim value of 0 means no robot holds the pot; ReadPot uses the same zero for a
            // missing entry.
            if (claims is not null && claims.TryGetValue(potId, out var claim) && claim != 0)
                return false;
            // Because of the != true test, a missing action manager (null) counts as nothing
            // queued.
            return !plant._IsPendingPlant && !plant.IsPendingFertWork()
                && world._ActionManager?.HasActionInQueue(
                    game.Value.Role._InstanceId, PlantAction, potId) != true;
        }
        catch (Exception ex) { ReportOnce("pot recheck", ex); return false; }
    }

    public bool Fertilize(long potId, int fertId)
        => Press("fertilize", () =>
        {
            var game = LoadedGame();
            if (game is null || FindPot(game.Value.Agents, potId) is null) return false;
            game.Value.Role.OnAddFertilizerConfirm(potId, fertId);
            _log($"lined up fertilizing pot {potId} with item {fertId}{Queued(game.Value, FertilizeAction, potId)}");
            return true;
        });

    public bool Tend(long potId, TendAction action)
        => Press("tend", () =>
        {
            var game = LoadedGame();
            if (game is null || FindPot(game.Value.Agents, potId) is null) return false;
            // ChoreAction throws for an unknown TendAction; Press catches that and answers false.
            int actionId = ChoreAction(action);
            PlantChoreBatchManager.Dispatch(potId, 0, actionId);
            _log($"lined up chore {actionId} at pot {potId}{Queued(game.Value, actionId, potId)}");
            return true;
        });

    public bool TendAll()
        => Press("tend all", () =>
        {
            var batch = LoadedGame()?.World._PlantChoreBatchManager;
            // Answers false, without logging, when there is no loaded game, no batch manager, or
            // the batch feature is still locked.
            if (batch is null || !batch.IsUnlocked()) return false;
            // Open TendHooks's gate around the request, and only it.
            TendHooks.IsOwnBatch = true;
            // The finally resets the flag even when the request throws, so later batch requests
            // from the game are not taken for this plugin's own; Press then reports the exception.
            try { batch.OnBatchRequest(); } finally { TendHooks.IsOwnBatch = false; }
            _log("sent the tend-everything patrol");
            return true;
        });

    /// <summary>
    /// Finds the robot by its NPC instance id among the seed-planting robots, writes both tier
    /// presets, then reads them back.
    /// </summary>
    public bool SetRobotTier(long robotId, int tier, int seedId, int fertId)
        => Press("robot tier", () =>
        {
            var game = LoadedGame();
            RobotComponent? robot = null;
            if (game is not null)
                foreach (var found in PlanterRobots(game.Value.Agents))
                    if (found.Npc._InstanceId == robotId)
                    {
                        robot = found.Robot;
                        break;
                    }
            // The tier is checked after the search; for example, tier 3 is rejected because only 0
            // to 2 exist.
            if (robot is null || tier < 0 || tier >= RobotTiers) return false;

            robot.SetSowPreset(tier, seedId);
            robot.SetSowFertPreset(tier, fertId);
            // Read-back check: true only if the robot now holds both the seed and the fertilizer
            // that were written.
            bool applied = robot.GetSowPreset(tier) == seedId
                && robot.GetSowFertPreset(tier) == fertId;
            _log(applied
                ? $"robot {robotId} tier {tier} now sows {seedId} with {fertId}"
                : $"robot {robotId} did not take seed {seedId} / fertilizer {fertId} on tier {tier}");
            return applied;
        });

    // One reading request, driven through ReadSteps as a sliced job.
    private ReadRun StartRead(Game game, bool isSync)
    {
        // The run is created first so ReadSteps can be given it; Job is assigned afterwards, which
        // is why Job is a settable property initialised to null!. Now comes from unscaled time, so
        // it ignores the game's time scale.
        var run = new ReadRun(game.World.Pointer, isSync, Time.unscaledTime);
        run.Job = new SlicedJob(ReadSteps(game, run));
        return run;
    }

    /// <summary>
    /// Does nothing for the same world and save. _robotNames is not cleared here, since it is keyed
    /// by config id rather than by instance id.
    /// </summary>
    private void KeepMemoFor(IntPtr world, string saveKey)
    {
        if (_memoKey.World == world && _memoKey.Save == saveKey) return;
        _memoKey = (world, saveKey);
        _unsuitable.Clear(); // Id-keyed, and ids repeat from save to save.
        _areaNames.Clear();
    }

    /// <summary>
    /// Null both when the furniture has no plant component and when the lookup throws.
    /// </summary>
    private PlantComponent? PlantOf(Furniture furniture)
    {
        try
        {
            return AgentTools.GetAgentComponent<PlantComponent>(furniture);
        }
        catch (Exception ex) { ReportOnce("pot read", ex); return null; }
    }

    /// <summary>
    /// Null when the role has no attribute component or the read throws.
    /// </summary>
    private float? ReadStamina(LeadingRole role)
    {
        try
        {
            return AgentTools.GetAgentComponent<AttributeComponent>(role)
                ?.GetTotalValue_Float(AttrName.Stamina);
        }
        catch (Exception ex) { ReportOnce("stamina read", ex); return null; }
    }

    /// <summary>
    /// Zero when the setting cannot be read.
    /// </summary>
    private int ReadChoreCost()
    {
        try { return GameKey.GlobalSetting_PlantActionCost; }
        catch (Exception ex) { ReportOnce("chore cost read", ex); return 0; }
    }

    // Appends up to ShowIdsPerStep pots' show instance ids, looking
    // each one up by its own logic id. False when the show side's
    // agent models cannot be read.
    private bool AddShowIds(List<Pot> pots, int from, Dictionary<long, long> ids)
    {
        try
        {
            var models = ExiledToolkit.Game.GameSingleton
                .Existing<BattleShowWorld>()?._AgentModelManager;
            if (models is null) return false;
            // For example, with from = 32 and 40 pots this handles indices 32 to 39; with 100 pots
            // it handles 32 to 47. Pots with no show model are left out of ids.
            for (int i = from; i < pots.Count && i < from + ShowIdsPerStep; i++)
            {
                var model = models.GetAgentModelByLogicInstanceId(pots[i].Id);
                if (model is not null) ids[pots[i].Id] = model._InstanceId;
            }
            return true;
        }
        catch (Exception ex)
        {
            ReportOnce("show id read", ex);
            return false;
        }
    }

    /// <summary>
    /// Null unless the logic world, config, agent manager and leading role all exist and the world
    /// state is Normal; a missing time manager also fails that test.
    /// </summary>
    private static Game? LoadedGame()
    {
        var world = ExiledToolkit.Game.GameSingleton.Existing<BattleLogicWorld>();
        var config = ExiledToolkit.Game.GameSingleton.Existing<ConfigManager>();
        var agents = world?._AgentManager;
        var role = agents?.GetLeadingRole();
        return world is not null && config is not null && agents is not null
            && role is not null && world._GameTimeManager?.WorldStateType == WorldStateType.Normal
            ? new Game(world, config, agents, role)
            : null;
    }

    // Shown on the home map, unlocked: the game's own test for "this pot
    // is yours now".
    private static bool IsShownPot(TagManager tags, AgentManager agents, Furniture furniture)
    {
        // All four checks must pass; a hidden pot, a pot off the home map, or a pot on a locked
        // point or area is not counted.
        int map = furniture._MapConfigId;
        return furniture._IsShow && agents.IsHomeMap(map)
            && FloorTagConstants.IsMapPointUnlocked(tags, map)
            && AreaUnlockConstants.IsFurnitureAreaUnlocked(furniture);
    }

    // Every read is via a guarded native method; a failure reports once per
    // operation and the pot stays unknown.
    private Pot? ReadPot(BattleLogicWorld world, PotKind kind, Furniture furniture,
        PlantComponent plant, long roleId, Il2CppSystem.Collections.Generic.Dictionary<long, long>? claims,
        Dictionary<int, Config_Plant> cropRows, Dictionary<int, string> areaNames,
        IReadOnlySet<int> unsuitable)
    {
        try
        {
            long id = furniture._InstanceId;
            // Zero when there is no claims dictionary or the pot has no entry in it.
            long claim = claims is not null && claims.TryGetValue(id, out long holder) ? holder : 0L;
            // A pot counts as pending while the game has a plant or fertilizer step open, or while
            // the leading role has a PlantAction for it in the queue.
            bool planting = plant._IsPendingPlant || plant.IsPendingFertWork()
                || (world._ActionManager?.HasActionInQueue(roleId, PlantAction, id) ?? false);
            int area = ReadArea(furniture, areaNames);
            var state = StateOf(plant._State);
            bool growing = state == PotState.Growing;
            // Age is read only for growing or ripe crops; it feeds both TimeToRipe and HoursToRot.
            int age = growing || state == PotState.Ripe ? plant.GetCurrentTotalSeconds() : 0;
            int toRipe = growing ? TimeToRipe(plant, age) : 0;
            int totalSeconds = growing ? plant.GetActualGrowthTotalSeconds() : 0;
            // For example, totalSeconds 3600 with toRipe 900 gives 1 - 900/3600 = 0.75. Ripe,
            // withered and poor crops show as full; empty pots show as zero.
            float progress = state switch
            {
                PotState.Growing => totalSeconds > 0
                    ? 1f - (float)toRipe / totalSeconds : 0f,
                PotState.Ripe or PotState.Withered or PotState.Poor => 1f,
                _ => 0f
            };
            // PlantId and FertId are forced to 0 for empty pots, whatever those fields still hold.
            return new Pot(
                Id: id,
                KindId: kind.Id,
                Floor: Floors.Level(furniture._MapConfigId),
                Area: area,
                State: state,
                PlantId: state == PotState.Empty ? 0 : plant._PlantConfigId,
                Problems: (Problems)plant._AnomalyFlags & KnownProblems,
                Progress: progress,
                HoursToRipe: growing ? toRipe / SecondsPerHour : null,
                HoursToRot: state == PotState.Ripe ? HoursToRot(cropRows, plant, age) : null,
                FertId: state == PotState.Empty ? 0 : plant._FertItemConfigId,
                IsPending: planting,
                RobotId: claim,
                IsPowered: !kind.NeedsPower || IsPowered(plant),
                Unsuitable: unsuitable);
        }
        catch (Exception ex) { ReportOnce("pot read", ex); return null; }
    }

    // Remaining growth time, plus the time spent so far in a stall that
    // is still going on.
    private static int TimeToRipe(PlantComponent plant, int now)
    {
        // For example, 600 seconds remaining with a stall that began at 1000 and now at 1300 gives
        // 600 + 300 = 900. The Max keeps the result from dropping if now is before since.
        int toRipe = plant.GetRemainSeconds();
        int since = plant._AnomalyStallStartSeconds;
        if (plant._AnomalyFlags != PlantAnomaly.None && since > 0)
            return toRipe + Math.Max(0, now - since);
        return toRipe;
    }

    // Hours left before a ripe crop rots; null when it never withers or
    // has no harvest window.
    private static float? HoursToRot(Dictionary<int, Config_Plant> cropRows,
        PlantComponent plant, int now)
    {
        // For example, ripe at 5000 with a 3600-second window and now at 6800 leaves 1800 seconds,
        // which is 0.5 hours; past the window it clamps to 0.
        int start = plant._MatureStartTotalSeconds;
        if (plant.NeverWithers() || start <= 0) return null;
        // Without a crop row the window is 0, and the result is null.
        int window = cropRows.TryGetValue(plant._PlantConfigId, out var crop)
            ? plant.GetHarvestWindowSeconds(crop) : 0;
        if (window <= 0) return null;
        return Math.Max(0, start + window - now) / SecondsPerHour;
    }

    private bool IsPowered(PlantComponent plant)
    {
        // A failed check counts as powered, so a read error never marks a pot as unpowered.
        try { return plant.IsOwnerPowered(); }
        catch (Exception ex) { ReportOnce("power check", ex); return true; }
    }

    // A failed check reports once and contributes nothing: such a crop
    // reads as suitable, rather than guessed.
    private bool CheckCrop(Furniture furniture, Config_Plant crop,
        HashSet<int> unsuitable)
    {
        // Answers true whenever the check ran, whether or not the crop was suitable; false only on
        // an exception, with nothing added.
        try
        {
            if (!PlantComponent.IsEnvironmentSuitable(furniture, crop))
                unsuitable.Add(crop.ID);
            return true;
        }
        catch (Exception ex) { ReportOnce("suitability check", ex); return false; }
    }

    // Zero when the pot has no area, and then not recorded.
    private int ReadArea(Furniture furniture, Dictionary<int, string> areaNames)
    {
        try
        {
            // Two levels: the per-save cache _areaNames, and the areaNames map of the current
            // read, which only gets areas that pots actually carry.
            int area = EnvAreaHelper.GetFurnitureAreaId(furniture);
            if (area > 0 && !areaNames.ContainsKey(area))
            {
                // Asks the game for a display name only on a miss in the per-save cache; a missing
                // name is stored as "" so it is not asked for again.
                if (!_areaNames.TryGetValue(area, out var name))
                {
                    name = GameNames.NonEmpty(
                        EnvAreaHelper.GetAreaDisplayName(area)) ?? "";
                    _areaNames[area] = name;
                }
                areaNames[area] = name;    // only areas a pot carries count
            }
            return area;
        }
        catch (Exception ex) { ReportOnce("area read", ex); return 0; }
    }

    // The game's own state numbers, mapped onto this plugin's set rather
    // than colliding with it.
    private static PotState StateOf(PlantState state) => state switch
    {
        PlantState.Growing => PotState.Growing,
        PlantState.Ripe => PotState.Ripe,
        PlantState.Withered => PotState.Withered,
        PlantState.Poor => PotState.Poor,
        _ => PotState.Empty
    };

    // The robot with its sow presets per tier, by index; null if the read fails.
    private Robot? ReadRobot(ConfigManager config, AgentManager agents,
        DynamicNpc npc, RobotComponent component, bool isChinese, int number)
    {
        // The label is the Player-table name, or else the numbered robot text in the chosen
        // language.
        try
        {
            var tiers = new RobotTier[RobotTiers];
            for (int t = 0; t < RobotTiers; t++)
                tiers[t] = new RobotTier(
                    RobotSowRules.CapacityOfTier(t),
                    component.GetSowPreset(t),
                    component.GetSowFertPreset(t));
            long id = npc._InstanceId;
            string label = RobotName(config, npc._AgentConfigId)
                ?? Texts.RobotNumber.Say(isChinese, number);
            return new Robot(
                Id: id,
                Name: label,
                Floor: Floors.Level(agents.GetAgentFloor(id)),
                Tiers: tiers,
                Battery: (float)component.Battery,
                BatteryMax: (float)component.BatteryMax,
                IsOn: component.MasterOn);
        }
        catch (Exception ex) { ReportOnce("robot read", ex); return null; }
    }

    // Every seed-planting robot of this save, with its robot component.
    private List<(DynamicNpc Npc, RobotComponent Robot)> PlanterRobots(AgentManager agents)
    {
        // Robots found before an exception are still returned; the failure is reported once.
        var found = new List<(DynamicNpc, RobotComponent)>();
        try
        {
            var npcs = agents.GetDynamicNpcs();
            for (int i = 0; npcs is not null && i < npcs.Count; i++)
            {
                var npc = npcs[i];
                // Skips null entries, non-robots and robots of any other kind.
                if (npc?.IsRobot != true || npc.RobotKind != RobotKind.SeedPlanter) continue;
                var component = AgentTools.GetAgentComponent<RobotComponent>(npc);
                if (component is not null) found.Add((npc, component));
            }
        }
        catch (Exception ex) { ReportOnce("robot list", ex); }
        return found;
    }

    // Dynamic NPC names live in the Player table; several robots may
    // share one configuration.
    private string? RobotName(ConfigManager config, int configId)
    {
        // A cached null still counts as a hit.
        if (_robotNames.TryGetValue(configId, out string? cached)) return cached;
        var row = config._Config_Player_Dict is { } players
            && players.TryGetValue(configId, out var found) ? found : null;
        // The translated name comes first, then the row's local name; null if neither is usable.
        string? name = row is null
            ? null
            : GameNames.Translate(config, row.Name) ?? GameNames.NonEmpty(row.Name_Local);
        _robotNames[configId] = name;
        return name;
    }

    // Adds a stack of a known seed or fertilizer to the owned counts;
    // another owner's stock is skipped when the game's cost pool excludes it.
    private static void AddOwned(ItemData? item, FarmCatalog catalog, long roleId,
        Dictionary<int, int> owned)
    {
        if (item is null) return;
        int count = item._ItemCount;
        int configId = item._ItemConfigId;
        // Skips empty stacks and any item that is neither a catalog seed nor a catalog fertilizer.
        if (count <= 0 || (!catalog.Seeds.ContainsKey(configId) && !catalog.Fertilizers.ContainsKey(configId)))
            return;
        long owner = item._OwnerId;
        // The leading role's own stock always counts; another owner's stock counts unless the game
        // excludes that owner from its cost pool.
        if (owner != roleId && ItemManager.IsExcludedFromCostPool(owner)) return;
        // Adds to what is already counted, so 3 seeds already seen plus a stack of 5 makes 8.
        owned[configId] = (owned.TryGetValue(configId, out int seen) ? seen : 0) + count;
    }

    // Builds the catalog in steps: one yield per RowsPerStep rows scanned
    // and one per entry built.
    private IEnumerable<bool> CatalogSteps(ConfigManager config)
    {
        // Icons
        while (!AreIconsIn()) { if (_isSyncRead) WaitForIcons(); else yield return false; }
        // Pot rows: furniture that has a plant row.
        var potRows = new List<Config_Furniture>();
        // The counter is shared by all three table scans. For example, 100 furniture rows yield at
        // 64, and the plant scan next yields when seen reaches 128, after 28 plant rows.
        int seen = 0;
        if (config._Config_Furniture_Dict is { } furnitureRows)
            foreach (var potRow in furnitureRows.Values)
            {
                // Only furniture rows that point to a plant-furniture row are pot candidates.
                if (potRow is not null && potRow.PlantFurnitureID > 0)
                    potRows.Add(potRow);
                if (++seen % RowsPerStep == 0) yield return true;
            }
        // Pot kinds: id -> name, and capacity from the companion row.
        var kinds = new Dictionary<int, PotKind>();
        var potPlants = config._Config_FurniturePlant_Dict;
        foreach (var potRow in potRows)
        {
            // A pot row whose plant-furniture row is missing produces no kind, but still takes a
            // step.
            var plantRow = potPlants is not null && potPlants.TryGetValue(
                potRow.PlantFurnitureID, out var row) ? row : null;
            if (plantRow is not null)
            {
                string name = GameNames.Translate(config, potRow.Name)
                    ?? $"Pot {potRow.ID}";
                kinds[potRow.ID] = new PotKind(
                    potRow.ID, name, Icons().Resolve(GameNames.NonEmpty(potRow.ICON)),
                    plantRow.Capacity, (float)plantRow.AddLight, (float)plantRow.AddHeat,
                    plantRow.NeedPower, plantRow.GrowthFaster);
            }
            yield return true;
        }
        // Crop rows: id -> name + size + hours, with the icon of what the
        // crop yields. The full configured row is kept past the scan: the
        // suitability check needs every field the game reads.
        var cropRows = new List<Config_Plant>();
        if (config._Config_Plant_Dict is { } plantRows)
            foreach (var crop in plantRows.Values)
            {
                if (crop is not null) cropRows.Add(crop);
                if (++seen % RowsPerStep == 0) yield return true;
            }
        var crops = new Dictionary<int, Crop>();
        foreach (var crop in cropRows)
        {
            // Falls back from the translated name to the local name to "Crop {id}".
            string name = GameNames.Translate(config, crop.Name)
                ?? GameNames.NonEmpty(crop.Name_Local) ?? $"Crop {crop.ID}";
            // The icon is taken from the first item the crop yields; a crop with no Gain entries
            // gets a null icon.
            var result = crop.Gain is { Count: > 0 } ? ItemRow(config, crop.Gain[0]) : null;
            // Config times are in seconds, so a GrowthTime of 7200 becomes 2 hours.
            crops[crop.ID] = new Crop(
                crop.ID, name, ItemIcon(result), crop.Size,
                crop.GrowthTime / SecondsPerHour, crop.HarvestTime / SecondsPerHour,
                GreenhouseResearchPlant.IsResearchPlant(crop.ID));
            yield return true;
        }
        // Seeds and fertilizers are read in one pass and partitioned after, so
        // no extra pass just to classify.
        var seedRows = new List<Config_Item>();
        var fertRows = new List<Config_Item>();
        if (config._Config_Item_Dict is { } itemRows)
            foreach (var row in itemRows.Values)
            {
                if (row is not null && row.Category == SeedCategory) seedRows.Add(row);
                else if (row is not null && row.Category == FertilizerCategory) fertRows.Add(row);
                if (++seen % RowsPerStep == 0) yield return true;
            }

        // Seeds: name, icon, crop (seeds without one drop here)
        var seeds = new Dictionary<int, SeedItem>();
        foreach (var seed in seedRows)
        {
            // Seeds that name no crop are dropped, but each one still takes a step.
            if (seed.Plant > 0)
                seeds[seed.ID] = new SeedItem(seed.ID, ItemName(config, seed),
                    ItemIcon(seed), seed.Plant);
            yield return true;
        }
        // Fertilizers: name, icon, boost
        var fertilizers = new Dictionary<int, Fertilizer>();
        foreach (var fertilizer in fertRows)
        {
            fertilizers.Add(fertilizer.ID, new Fertilizer(fertilizer.ID, ItemName(config, fertilizer),
                ItemIcon(fertilizer), fertilizer.Plant_Fast));
            yield return true;
        }

        // Both are assigned only after every step has run, so an abandoned run never exposes a
        // partial catalog.
        _builtCropRows = cropRows;
        _built = new FarmCatalog(kinds, crops, seeds, fertilizers);
    }

    /// <summary>
    /// Null when the item table is missing or holds no row with that id.
    /// </summary>
    private static Config_Item? ItemRow(ConfigManager config, int id)
        => config._Config_Item_Dict is { } rows && rows.TryGetValue(id, out var row) ? row : null;

    private bool IsHome(AgentManager agents)
    {
        // False when the current map cannot be read.
        try { return agents.IsHomeMap(ExploreSearchStateManager.GetCurrentMapId()); }
        catch (Exception ex) { ReportOnce("home check", ex); return false; }
    }

    private static Furniture? FindPot(AgentManager agents, long potId)
    {
        // Linear scan over every furniture; null when the list is missing or no instance id
        // matches.
        var furnitures = agents.GetAllFurnitures();
        for (int i = 0; furnitures is not null && i < furnitures.Count; i++)
            if (furnitures[i]?._InstanceId == potId) return furnitures[i];
        return null;
    }

    /// <summary>
    /// Suffix for the action log lines, showing whether the leading role's action is already in the
    /// game queue.
    /// </summary>
    private static string Queued(Game game, int actionId, long potId)
        => game.World._ActionManager?.HasActionInQueue(
               game.Role._InstanceId, actionId, potId) == true
            ? " (queued)"
            : " (not seen in the queue yet)";

    // The game's chore action ids, one per tend action.
    private static int ChoreAction(TendAction action) => action switch
    {
        TendAction.Pests => 1613,
        TendAction.Weeds => 1614,
        TendAction.Water => 1615,
        TendAction.Clear => 1616,
        TendAction.Harvest => 1617,
        TendAction.Uproot => 1618,
        _ => throw new ArgumentOutOfRangeException(nameof(action), action, "unknown chore")
    };

    // Runs one press; a failure reports once and answers false.
    private bool Press(string operation, Func<bool> press)
    {
        // Exceptions are reported under the operation name, so each action kind is logged at most
        // once.
        try { return press(); }
        catch (Exception ex) { ReportOnce(operation, ex); return false; }
    }

    /// <summary>
    /// Falls back to "Item {id}" when the game gives no name.
    /// </summary>
    private static string ItemName(ConfigManager config, Config_Item item)
        => GameNames.ItemName(config, item) ?? $"Item {item.ID}";

    /// <summary>
    /// Prefers the web icon over the plain icon and resolves it against the current index, which is
    /// empty until the scan result has been taken.
    /// </summary>
    private string? ItemIcon(Config_Item? item)
        => item is null ? null : Icons().Resolve(
            GameNames.NonEmpty(item.WebIcon) ?? GameNames.NonEmpty(item.Icon));

    /// <summary>
    /// Never null: an empty index is used until AreIconsIn stores the scan result.
    /// </summary>
    private IconIndex Icons()
        => _icons ?? IconIndex.Empty;

    // True once the icon scan has finished and its index is taken; starts
    // the scan if none is running. A failed scan leaves an empty index.
    private bool AreIconsIn()
    {
        if (_icons is not null) return true;
        _iconScan ??= StartIconScan();
        // While the scan is still running the caller gets false; CatalogSteps then yields and asks
        // again on a later step.
        if (!_iconScan.IsCompleted) return false;
        // A faulted or cancelled scan becomes an empty index plus the note; a cancelled task has
        // no exception, so its message part is empty.
        var finished = _iconScan.Status == TaskStatus.RanToCompletion
            ? _iconScan.Result
            : (IconIndex.Empty, NoIconsNote + _iconScan.Exception?.GetBaseException().Message);
        (_icons, string logLine) = finished;
        _iconScan = null;
        // Logged once, because _icons is set and every later call returns early.
        _log(logLine);
        return true;
    }

    // Blocking wait, for sync reads only.
    private void WaitForIcons()
    {
        _iconScan ??= StartIconScan();
        // The AggregateException is swallowed because the AreIconsIn call below reads the faulted
        // status and logs the message itself.
        try { _iconScan.Wait(); } catch (AggregateException) { }
        AreIconsIn();
    }

    private static Task<(IconIndex, string)> StartIconScan()
    {
        // Exceptions thrown while starting the scan become a finished task, so callers only ever
        // deal with a task.
        try { return WebIcons.StartScan(); }
        // A scan that cannot start counts as a failed one.
        catch (Exception ex) { return Task.FromResult((IconIndex.Empty, NoIconsNote + ex.Message)); }
    }

    // Reported once per kind of operation.
    private void ReportOnce(string operation, Exception ex)
    {
        // HashSet.Add returns false for a name already seen. PlantOf and ReadPot share "pot read",
        // so a failure in either one silences the other.
        if (_reportedFailures.Add(operation))
            _log($"{operation} failed (each kind reported once): {ex}");
    }

    /// <summary>
    /// Bundles the four game objects that LoadedGame has confirmed are non-null and that the world
    /// state is Normal.
    /// </summary>
    private readonly struct Game
    {
        public Game(BattleLogicWorld world, ConfigManager config, AgentManager agents, LeadingRole role)
        {
            World = world;
            Config = config;
            Agents = agents;
            Role = role;
        }

        public BattleLogicWorld World { get; }
        public ConfigManager Config { get; }
        public AgentManager Agents { get; }
        public LeadingRole Role { get; }
    }

    // One read run: its sliced job and, once finished, its result.
    private sealed class ReadRun
    {
        /// <summary>
        /// The world pointer and the start time are fixed when the run is created.
        /// </summary>
        public ReadRun(IntPtr world, bool isSync, float now)
        {
            World = world;
            IsSync = isSync;
            Now = now;
        }

        public IntPtr World { get; }
        public bool IsSync { get; }
        public float Now { get; }
        public SlicedJob Job { get; set; } = null!;
        public bool HasRechecked { get; set; }
        public FarmRead? Result { get; set; }
    }
}
