using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ExiledToolkit.Game;
using ExiledToolkit.Kit;
using FarmHub.Core;
using GameCore.HotUpdate.Battle.Logic;

namespace FarmHub.Adapters;

// The read of the farm: the catalog once per config and language, then the home's pots, robots,
// owned seeds and fertilizers, show ids, stamina and chore cost.
internal sealed partial class GameFarm
{
    /// <summary>The whole read at once, for presses and for opening the window.</summary>
    public FarmRead Read()
    {
        var game = LoadedGame();
        if (game is null) return Unloaded();

        var run = StartRead(game.Value, isSync: true);
        _isSyncRead = true;
        try
        {
            // A sync read waits for the icons in place and never runs out of slice.
            while (!run.Job.Run(NeverSpent)) { }
            return run.Result!;
        }
        catch (Exception ex) { return Failed(ex); }
        finally { _isSyncRead = false; }
    }

    /// <summary>One slice of the read a frame; null while the read is still going.</summary>
    public FarmRead? AdvanceRead()
    {
        var game = LoadedGame();
        if (game is null)
        {
            _read = null;
            return Unloaded();
        }

        // A run begun on another world is dropped.
        if (_read is null || _read.World != game.Value.World.Pointer) _read = StartRead(game.Value, isSync: false);
        _sliceEndsAt = Stopwatch.GetTimestamp() + SliceTicks;
        try
        {
            if (!_read.Job.Run(_isSliceSpent)) return null;
            return _read.Result;
        }
        catch (Exception ex) { return Failed(ex); }
        finally
        {
            if (_read?.Result is not null) _read = null;
        }
    }

    private IEnumerable<bool> ReadSteps(Game game, ReadRun run)
    {
        bool isChinese = GameLanguage.IsChinese();
        var agents = game.Agents;
        if (!IsHome(agents))
        {
            run.Result = new FarmRead.NotReady(Texts.Away.Pick(isChinese));
            yield break;
        }

        // The catalog is built once per config and language, over as many frames as it takes,
        // and published by whichever read finishes the build.
        var key = (game.Config.Pointer, isChinese);
        if (_catalog is null || _catalogKey != key)
        {
            if (_build is null || _buildKey != key) (_build, _buildKey) = (new SlicedJob(CatalogSteps(game.Config)), key);
            var build = _build;
            while (!build.Run(run.IsSync ? NeverSpent : _isSliceSpent)) yield return false;
            if (ReferenceEquals(_build, build))
            {
                (_catalog, _catalogKey, _cropRows, _build) = (_built, key, _builtCropRows, null);
                _cropRowsById = _cropRows.ToDictionary(row => row.ID);
            }
        }
        var catalog = _catalog!;

        string? saveKey = SaveSlot.CurrentKey();
        KeepMemoFor(game.World.Pointer, saveKey!);
        long roleId = game.Role._InstanceId;
        var claims = game.World._PlantChoreManager?._claims;
        var areaNames = new Dictionary<int, string>();
        var pots = new List<Pot>();
        var furnitures = agents.GetAllFurnitures();
        for (int i = 0; furnitures is not null && i < furnitures.Count; i++)
        {
            var furniture = furnitures[i];
            if (furniture is null || !catalog.Kinds.TryGetValue(furniture._ConfigId, out var kind)
                || !IsShownPot(game.World._TagManager, agents, furniture)) continue;
            var plant = PlantOf(furniture);
            if (plant is null) continue;

            // The crops this spot cannot grow, kept for SuitabilitySeconds. A pot never checked is
            // checked now; of the stale ones, one a run is checked again.
            var memoKey = (furniture._InstanceId, kind.Id);
            bool isKnown = _unsuitable.TryGetValue(memoKey, out var memo);
            IReadOnlySet<int> unsuitable = isKnown ? memo.Item2 : NoCrops;
            if (!isKnown || (run.Now - memo.Item1 >= SuitabilitySeconds && !run.HasRechecked))
            {
                run.HasRechecked |= isKnown;
                var found = new HashSet<int>();
                bool isChecked = true;
                for (int c = 0; c < _cropRows.Count; c++)
                {
                    isChecked &= CheckCrop(furniture, _cropRows[c], found);
                    if ((c + 1) % CropsPerStep == 0) yield return true;
                }
                // A pot whose check failed is tried again on the next read.
                if (isChecked) _unsuitable[memoKey] = (run.Now, found);
                unsuitable = found;
            }

            if (ReadPot(game.World, kind, furniture, plant, roleId, claims, _cropRowsById, areaNames, unsuitable) is { } pot)
                pots.Add(pot);
            yield return true;
        }

        var robots = new List<Robot>();
        var planters = PlanterRobots(agents);
        for (int r = 0; r < planters.Count; r++)
            if (ReadRobot(game.Config, agents, planters[r].Npc, planters[r].Robot, isChinese, r + 1) is { } robot)
                robots.Add(robot);
        yield return true;

        var owned = new Dictionary<int, int>();
        var items = game.World._ItemManager?._Items;
        for (int i = 0; items is not null && i < items.Count; i++)
        {
            AddOwned(items[i], catalog, roleId, owned);
            if ((i + 1) % RowsPerStep == 0) yield return true;
        }

        var showIds = new Dictionary<long, long>();
        for (int from = 0; from < pots.Count && AddShowIds(pots, from, showIds); from += ShowIdsPerStep)
            yield return true;

        run.Result = new FarmRead.Ready(new FarmWorld(catalog, pots, robots, owned, areaNames,
            Floors.Level(agents.GetAgentFloor(roleId)), saveKey!)
        {
            Stamina = ReadStamina(game.Role),
            ChoreCost = ReadChoreCost(),
            ShowIds = showIds,
        });
    }

    /// <summary>No game at all, or a game whose world is not up yet.</summary>
    private static FarmRead Unloaded()
        => ExiledToolkit.Game.GameSingleton.Existing<BattleLogicWorld>() is null
            ? NoGameRead
            : new FarmRead.NotReady(Texts.NoWorld.Pick(GameLanguage.IsChinese()));

    /// <summary>A read that threw: reported once, and the catalog build starts over.</summary>
    private FarmRead Failed(Exception ex)
    {
        ReportOnce("read", ex);
        (_read, _build) = (null, null);
        return new FarmRead.NotReady(Texts.ReadFailed.Pick(GameLanguage.IsChinese()));
    }
}
