// Stand-in for the game itself: its config tables, the home world with its pots, robots, items
// and role, its action queue, Tend Garden and shortcut keys, and its show side. GameSave.Load
// builds it from a JSON save file; GameLoop is its frame work (the action queue and G).
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.Battle.Show;
using UnityEngine;
using Claims = Il2CppSystem.Collections.Generic.Dictionary<long, long>;

namespace GameCore.HotUpdate
{
    public sealed class ConfigManager : Il2CppSystem.Object
    {
        /// <summary>The game's language: "en" or "zh".</summary>
        public string Language = "en";
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Furniture>? _Config_Furniture_Dict;
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_FurniturePlant>? _Config_FurniturePlant_Dict;
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Plant>? _Config_Plant_Dict;
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item>? _Config_Item_Dict;
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Player>? _Config_Player_Dict;
        public Il2CppSystem.Collections.Generic.Dictionary<string, Config_Text>? _Config_Text_Dict;
    }

    public sealed class Config_Furniture
    {
        public int ID;
        public string? Name;
        public string? ICON;
        public int PlantFurnitureID;
    }

    public sealed class Config_FurniturePlant
    {
        public int ID;
        public int Capacity;
        public double AddLight;
        public double AddHeat;
        public bool NeedPower;
        public float GrowthFaster;
    }

    public sealed class Config_Plant
    {
        public int ID;
        public string? Name;
        public string? Name_Local;
        public List<int>? Gain;
        public int Size;
        public int GrowthTime;
        public int HarvestTime;
        public double NeedLight;
        public double NeedHeat;
        public bool IsResearch;
    }

    public sealed class Config_Item
    {
        public int ID;
        public string? Name;
        public string? Name_Local;
        public int Category;
        public int Plant;
        public float Plant_Fast;
        public string? WebIcon;
        public string? Icon;
    }

    public sealed class Config_Player
    {
        public int ID;
        public string? Name;
        public string? Name_Local;
    }

    public sealed class Config_Text
    {
        public string? English;
        public string? Chinese;
    }

    public static class GameKey
    {
        public static int GlobalSetting_PlantActionCost => GameSingleton.Existing<BattleLogicWorld>()?._ChoreCost ?? 0;
    }

    /// <summary>The game's own shortcut keys: G is Tend Garden.</summary>
    public sealed class ShortcutManager
    {
        /// <summary>True while the player types in one of the game's text boxes.</summary>
        public bool IsTyping;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeyDown(KeyCode key)
        {
            if (key == KeyCode.G) GameSingleton.Existing<BattleLogicWorld>()?._PlantChoreBatchManager?.OnBatchRequest();
        }
    }

    /// <summary>The game's frame work: finishes due actions and hands pressed keys to the shortcuts.</summary>
    public sealed class GameLoop(IntPtr pointer) : MonoBehaviour(pointer)
    {
        private void Update()
        {
            GameSingleton.Existing<BattleLogicWorld>()?._ActionManager?.Finish(Time.unscaledTime);
            var shortcuts = GameSingleton.Existing<ShortcutManager>();
            if (shortcuts is { IsTyping: false } && Input.GetKeyDown(KeyCode.G)) shortcuts.OnKeyDown(KeyCode.G);
        }
    }

    /// <summary>Loads a save file into the game: config tables, the world and its show side.</summary>
    public static class GameSave
    {
        private static readonly JsonSerializerOptions Options = new()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            Converters = { new JsonStringEnumConverter() },
        };

        public static BattleLogicWorld Load(string path)
        {
            var save = JsonSerializer.Deserialize<SaveFile>(File.ReadAllText(path), Options)
                ?? throw new InvalidDataException("empty save " + path);
            var config = new ConfigManager
            {
                Language = save.Language,
                _Config_Furniture_Dict = Table(save.Config.Furniture, row => row.ID),
                _Config_FurniturePlant_Dict = Table(save.Config.FurniturePlant, row => row.ID),
                _Config_Plant_Dict = Table(save.Config.Plants, row => row.ID),
                _Config_Item_Dict = Table(save.Config.Items, row => row.ID),
                _Config_Player_Dict = Table(save.Config.Players, row => row.ID),
                _Config_Text_Dict = Table(save.Config.Texts, pair => pair.Key, pair => pair.Value),
            };
            var world = new BattleLogicWorld
            {
                _SaveKey = save.SaveKey,
                _Replant = save.Replant,
                _CurrentMap = save.CurrentMap,
                _ChoreCost = save.ChoreCost,
                _Areas = save.Areas.ToDictionary(area => area.Id),
                _GameTimeManager = new GameTimeManager(),
                _PlantChoreManager = new PlantChoreManager(),
                _ActionManager = new ActionManager(save.ActionSeconds),
                _TagManager = new TagManager { UnlockedMaps = save.HomeMaps.Except(save.LockedMaps).ToHashSet() },
                _ItemManager = new ItemManager(save.Items.Select(item => new ItemData
                    { _ItemConfigId = item.Item, _ItemCount = item.Count, _OwnerId = item.Owner }).ToList(), save.ExcludedOwners),
            };
            world._PlantChoreBatchManager = new PlantChoreBatchManager(world) { _IsUnlocked = save.TendUnlocked };
            var role = new LeadingRole(world) { _InstanceId = save.RoleId, _MapConfigId = save.RoleMap };
            role.Components.Add(new AttributeComponent { Stamina = save.Stamina });
            var models = new AgentModelManager();
            var agents = new AgentManager(role, save.HomeMaps);
            foreach (var pot in save.Pots)
            {
                var furniture = new Furniture
                {
                    _InstanceId = pot.Id, _MapConfigId = pot.Map, _ConfigId = pot.Furniture, _AreaId = pot.Area,
                    _IsShow = pot.Shown, _IsPowered = pot.Powered, _Light = pot.Light, _Heat = pot.Heat,
                };
                var crop = config._Config_Plant_Dict.TryGetValue(pot.Plant, out var row) ? row : null;
                furniture.Components.Add(new PlantComponent(furniture, world)
                {
                    _State = pot.State, _PlantConfigId = pot.Plant, _FertItemConfigId = pot.Fert, _AnomalyFlags = pot.Problems,
                    _AgeSeconds = pot.Age, _GrownSeconds = pot.Grown, _Crop = crop,
                    _AnomalyStallStartSeconds = pot.Problems == PlantAnomaly.None ? 0 : pot.Age,
                    _MatureStartTotalSeconds = pot.State == PlantState.Growing ? 0 : crop?.GrowthTime ?? 0,
                });
                agents.Furnitures.Add(furniture);
                if (pot.Robot != 0) world._PlantChoreManager._claims[pot.Id] = pot.Robot;
                models.Add(pot.Id);
            }
            foreach (var robot in save.Robots)
            {
                var npc = new DynamicNpc
                {
                    _InstanceId = robot.Id, _MapConfigId = robot.Map, _AgentConfigId = robot.Config,
                    IsRobot = true, RobotKind = RobotKind.SeedPlanter,
                };
                npc.Components.Add(new RobotComponent
                {
                    Battery = robot.Battery, BatteryMax = robot.BatteryMax, MasterOn = robot.On,
                    _SowPresets = robot.Seeds, _SowFertPresets = robot.Ferts,
                });
                agents.Npcs.Add(npc);
            }
            world._AgentManager = agents;
            GameSingleton.Set(config);
            GameSingleton.Set(world);
            GameSingleton.Set(new BattleShowWorld { _AgentModelManager = models });
            GameSingleton.Set(new ShortcutManager());
            FrameLoop.Remove<GameLoop>();
            FrameLoop.Add(new GameLoop(new Il2CppSystem.Object().Pointer));
            Console.WriteLine($"game> loaded {path}: {save.Pots.Count} pots, {save.Robots.Count} robots");
            return world;
        }

        private static Il2CppSystem.Collections.Generic.Dictionary<TKey, TValue> Table<TKey, TValue>(
            IEnumerable<TValue> rows, Func<TValue, TKey> key) where TKey : notnull => Table(rows, key, row => row);

        private static Il2CppSystem.Collections.Generic.Dictionary<TKey, TValue> Table<TRow, TKey, TValue>(
            IEnumerable<TRow> rows, Func<TRow, TKey> key, Func<TRow, TValue> value) where TKey : notnull
        {
            var table = new Il2CppSystem.Collections.Generic.Dictionary<TKey, TValue>();
            foreach (var row in rows) table[key(row)] = value(row);
            return table;
        }

        private sealed class SaveFile
        {
            public string? SaveKey;
            public string Language = "en";
            public bool Replant;
            public bool TendUnlocked = true;
            public int[] HomeMaps = [1];
            public int[] LockedMaps = [];
            public int CurrentMap = 1;
            public long RoleId = 1;
            public int RoleMap = 1;
            public float Stamina;
            public int ChoreCost;
            public double ActionSeconds = 0.25;
            public long[] ExcludedOwners = [];
            public ConfigTables Config = new();
            public List<Area> Areas = [];
            public List<PotSave> Pots = [];
            public List<RobotSave> Robots = [];
            public List<ItemSave> Items = [];
        }

        private sealed class ConfigTables
        {
            public List<Config_Furniture> Furniture = [];
            public List<Config_FurniturePlant> FurniturePlant = [];
            public List<Config_Plant> Plants = [];
            public List<Config_Item> Items = [];
            public List<Config_Player> Players = [];
            public Dictionary<string, Config_Text> Texts = [];
        }

        private sealed class PotSave
        {
            public long Id;
            public int Furniture;
            public int Map = 1;
            public int Area;
            public bool Shown = true;
            public bool Powered = true;
            public double Light;
            public double Heat;
            public PlantState State;
            public int Plant;
            public int Fert;
            public PlantAnomaly Problems;
            public int Age;
            public int Grown;
            public long Robot;
        }

        private sealed class RobotSave
        {
            public long Id;
            public int Config;
            public int Map = 1;
            public double Battery;
            public double BatteryMax = 100;
            public bool On = true;
            public int[] Seeds = new int[3];
            public int[] Ferts = new int[3];
        }

        private sealed class ItemSave
        {
            public int Item;
            public int Count;
            public long Owner;
        }
    }
}

namespace GameCore.HotUpdate.Battle.Show
{
    public sealed class BattleShowWorld
    {
        public AgentModelManager? _AgentModelManager;
    }

    public sealed class AgentModel
    {
        public long _InstanceId;
    }

    public sealed class AgentModelManager
    {
        private readonly Dictionary<long, AgentModel> _byLogicId = new();

        internal void Add(long logicId) => _byLogicId[logicId] = new AgentModel { _InstanceId = 1_000_000 + _byLogicId.Count };

        public AgentModel? GetAgentModelByLogicInstanceId(long logicId) => _byLogicId.GetValueOrDefault(logicId);
    }
}

namespace GameCore.HotUpdate.Battle.Logic
{
    public enum WorldStateType { Loading, Normal, Saving }

    public enum PlantState { None, Growing, Ripe, Withered, Poor }

    [Flags]
    public enum PlantAnomaly { None = 0, Pests = 1, Weeds = 2, Dry = 4, TooDark = 8, TooBright = 16, TooCold = 32, NeedsFeed = 64 }

    public enum RobotKind { None, SeedPlanter, Harvester }

    public enum AttrName { Stamina }

    public sealed class Area
    {
        public int Id;
        public string? Name;
        public bool Unlocked = true;
    }

    public sealed class BattleLogicWorld : Il2CppSystem.Object
    {
        public string? _SaveKey;
        /// <summary>The Replant box of Tend Garden.</summary>
        public bool _Replant;
        public int _CurrentMap;
        public int _ChoreCost;
        public Dictionary<int, Area> _Areas = new();
        public AgentManager? _AgentManager;
        public GameTimeManager? _GameTimeManager;
        public PlantChoreManager? _PlantChoreManager;
        public ActionManager? _ActionManager;
        public PlantChoreBatchManager? _PlantChoreBatchManager;
        public TagManager _TagManager = new();
        public ItemManager? _ItemManager;
    }

    public sealed class GameTimeManager
    {
        public WorldStateType WorldStateType = WorldStateType.Normal;
    }

    public sealed class PlantChoreManager
    {
        /// <summary>Pot id to the robot that holds it.</summary>
        public Claims _claims = new();
    }

    public sealed class TagManager
    {
        public HashSet<int> UnlockedMaps = new();
    }

    public static class FloorTagConstants
    {
        public static bool IsMapPointUnlocked(TagManager tags, int map) => tags.UnlockedMaps.Contains(map);
    }

    public static class AreaUnlockConstants
    {
        public static bool IsFurnitureAreaUnlocked(Furniture furniture) =>
            GameSingleton.Existing<BattleLogicWorld>()?._Areas.TryGetValue(furniture._AreaId, out var area) != true || area!.Unlocked;
    }

    public static class EnvAreaHelper
    {
        public static int GetFurnitureAreaId(Furniture furniture) => furniture._AreaId;

        public static string GetAreaDisplayName(int area)
        {
            var name = GameSingleton.Existing<BattleLogicWorld>()?._Areas.GetValueOrDefault(area)?.Name;
            var config = GameSingleton.Existing<ConfigManager>();
            return (config is null ? null : GameNames.Translate(config, name)) ?? name ?? "";
        }
    }

    public static class ExploreSearchStateManager
    {
        public static int GetCurrentMapId() => GameSingleton.Existing<BattleLogicWorld>()?._CurrentMap ?? 0;
    }

    public static class GreenhouseResearchPlant
    {
        public static bool IsResearchPlant(int plantId) =>
            GameSingleton.Existing<ConfigManager>()?._Config_Plant_Dict?.GetValueOrDefault(plantId)?.IsResearch == true;
    }

    public abstract class Agent : Il2CppSystem.Object
    {
        public long _InstanceId;
        public int _MapConfigId;
        internal readonly List<object> Components = new();
    }

    public static class AgentTools
    {
        public static T? GetAgentComponent<T>(Agent agent) where T : class => agent.Components.OfType<T>().FirstOrDefault();
    }

    public sealed class AttributeComponent
    {
        internal float Stamina;

        public float GetTotalValue_Float(AttrName name) => name == AttrName.Stamina ? Stamina : 0f;
    }

    public sealed class AgentManager(LeadingRole role, int[] homeMaps)
    {
        internal readonly List<Furniture> Furnitures = new();
        internal readonly List<DynamicNpc> Npcs = new();

        public LeadingRole? GetLeadingRole() => role;
        public bool IsHomeMap(int map) => homeMaps.Contains(map);
        public List<Furniture> GetAllFurnitures() => Furnitures;
        public List<DynamicNpc> GetDynamicNpcs() => Npcs;

        public int GetAgentFloor(long id) =>
            id == role._InstanceId ? role._MapConfigId
            : ((Agent?)Npcs.Find(npc => npc._InstanceId == id) ?? Furnitures.Find(pot => pot._InstanceId == id))?._MapConfigId ?? 0;
    }

    public sealed class Furniture : Agent
    {
        public bool _IsShow;
        public int _ConfigId;
        public int _AreaId;
        internal bool _IsPowered;
        internal double _Light;
        internal double _Heat;
    }

    public sealed class DynamicNpc : Agent
    {
        public bool IsRobot;
        public RobotKind RobotKind;
        public int _AgentConfigId;
    }

    public sealed class RobotComponent
    {
        public double Battery;
        public double BatteryMax;
        public bool MasterOn;
        internal int[] _SowPresets = new int[3];
        internal int[] _SowFertPresets = new int[3];

        public int GetSowPreset(int tier) => _SowPresets[tier];
        public int GetSowFertPreset(int tier) => _SowFertPresets[tier];
        public void SetSowPreset(int tier, int seedId) => _SowPresets[tier] = seedId;
        public void SetSowFertPreset(int tier, int fertId) => _SowFertPresets[tier] = fertId;
    }

    public static class RobotSowRules
    {
        /// <summary>The pot size each of a planter robot's three tiers sows.</summary>
        public static int CapacityOfTier(int tier) => tier switch { 0 => 2, 1 => 4, _ => 8 };
    }

    public sealed class PlantComponent(Furniture owner, BattleLogicWorld world)
    {
        public PlantState _State;
        public int _PlantConfigId;
        public int _FertItemConfigId;
        public bool _IsPendingPlant;
        public PlantAnomaly _AnomalyFlags;
        public int _AnomalyStallStartSeconds;
        public int _MatureStartTotalSeconds;
        internal int _AgeSeconds;
        internal int _GrownSeconds;
        internal Config_Plant? _Crop;

        public bool IsPendingFertWork() => world._ActionManager?.HasActionOnTarget(PlantChoreBatchManager.FertilizeAction, owner._InstanceId) == true;
        public int GetCurrentTotalSeconds() => _AgeSeconds;
        public int GetActualGrowthTotalSeconds() => _Crop?.GrowthTime ?? 0;
        public int GetRemainSeconds() => Math.Max(0, GetActualGrowthTotalSeconds() - _GrownSeconds);
        public bool NeverWithers() => _Crop is null || _Crop.HarvestTime <= 0;
        public int GetHarvestWindowSeconds(Config_Plant crop) => crop.HarvestTime;
        public bool IsOwnerPowered() => owner._IsPowered;

        public static bool IsEnvironmentSuitable(Furniture furniture, Config_Plant crop) =>
            crop.NeedLight <= furniture._Light && crop.NeedHeat <= furniture._Heat;

        /// <summary>Back to an empty pot.</summary>
        internal void Clear()
        {
            _State = PlantState.None;
            _PlantConfigId = _FertItemConfigId = _AgeSeconds = _GrownSeconds = _AnomalyStallStartSeconds = _MatureStartTotalSeconds = 0;
            _AnomalyFlags = PlantAnomaly.None;
            _Crop = null;
        }
    }

    public sealed class ItemData
    {
        public int _ItemConfigId;
        public int _ItemCount;
        public long _OwnerId;
    }

    public sealed class ItemManager
    {
        /// <summary>Owners whose stock the game never spends, such as a shop's.</summary>
        private static HashSet<long> _excluded = new();

        public List<ItemData> _Items;

        public ItemManager(List<ItemData> items, long[] excludedOwners)
        {
            _Items = items;
            _excluded = excludedOwners.ToHashSet();
        }

        public static bool IsExcludedFromCostPool(long owner) => _excluded.Contains(owner);

        private IEnumerable<ItemData> Pooled(int itemId) =>
            _Items.Where(item => item._ItemConfigId == itemId && !IsExcludedFromCostPool(item._OwnerId));

        /// <summary>Takes this many from the pooled stacks; false, taking nothing, when there are fewer.</summary>
        internal bool Take(int itemId, int count)
        {
            if (Pooled(itemId).Sum(item => item._ItemCount) < count) return false;
            foreach (var item in Pooled(itemId))
            {
                var taken = Math.Min(count, item._ItemCount);
                item._ItemCount -= taken;
                count -= taken;
            }
            _Items.RemoveAll(item => item._ItemCount == 0);
            return true;
        }

        internal void Add(int itemId, long owner, int count) =>
            _Items.Add(new ItemData { _ItemConfigId = itemId, _OwnerId = owner, _ItemCount = count });
    }

    /// <summary>Work lined up for the role: each action takes its turn and its time, then acts.</summary>
    public sealed class ActionManager(double actionSeconds)
    {
        private readonly List<(long Actor, int Action, long Target, double DoneAt, Action Act)> _queue = new();

        public bool HasActionInQueue(long actorId, int actionId, long targetId) =>
            _queue.Exists(entry => entry.Actor == actorId && entry.Action == actionId && entry.Target == targetId);

        internal bool HasActionOnTarget(int actionId, long targetId) =>
            _queue.Exists(entry => entry.Action == actionId && entry.Target == targetId);

        internal void Enqueue(long actorId, int actionId, long targetId, Action act)
        {
            var start = _queue.Count > 0 ? _queue[^1].DoneAt : Time.unscaledTime;
            _queue.Add((actorId, actionId, targetId, start + actionSeconds, act));
            Console.WriteLine($"game> queued action {actionId} at {targetId}");
        }

        internal void Finish(float now)
        {
            while (_queue.Count > 0 && _queue[0].DoneAt <= now)
            {
                var entry = _queue[0];
                _queue.RemoveAt(0);
                entry.Act();
            }
        }
    }

    public sealed class LeadingRole(BattleLogicWorld world) : Agent
    {
        public void OnPlantPanelStartPlant(long potId, int plantId, int seedCount, int fertId, int seedItemId)
        {
            var plant = PlantAt(potId);
            if (plant is null) return;
            var items = world._ItemManager!;
            var crop = GameSingleton.Existing<ConfigManager>()?._Config_Plant_Dict?.GetValueOrDefault(plantId);
            if (crop is null || !items.Take(seedItemId, seedCount))
            {
                Console.WriteLine($"game> planting pot {potId} failed");
                return;
            }
            var fertilizer = fertId > 0 && items.Take(fertId, 1) ? fertId : 0;
            plant._IsPendingPlant = true;
            world._ActionManager!.Enqueue(_InstanceId, PlantChoreBatchManager.PlantAction, potId, () =>
            {
                plant._IsPendingPlant = false;
                if (plant._State != PlantState.None)
                {
                    Console.WriteLine($"game> planting pot {potId} failed");
                    return;
                }
                plant._State = PlantState.Growing;
                plant._PlantConfigId = plantId;
                plant._Crop = crop;
                plant._FertItemConfigId = fertilizer;
                Console.WriteLine($"game> pot {potId} planted with {seedCount} of seed {seedItemId}, fertilizer {plant._FertItemConfigId}");
            });
        }

        public void OnAddFertilizerConfirm(long potId, int fertId)
        {
            var plant = PlantAt(potId);
            if (plant is null) return;
            if (!world._ItemManager!.Take(fertId, 1))
            {
                Console.WriteLine($"game> fertilizing pot {potId} with {fertId} failed");
                return;
            }
            world._ActionManager!.Enqueue(_InstanceId, PlantChoreBatchManager.FertilizeAction, potId, () =>
            {
                var done = plant._State == PlantState.Growing && plant._FertItemConfigId == 0;
                if (done) plant._FertItemConfigId = fertId;
                Console.WriteLine($"game> fertilizing pot {potId} with {fertId} {(done ? "done" : "failed")}");
            });
        }

        internal PlantComponent? PlantAt(long potId) =>
            world._AgentManager?.GetAllFurnitures().Find(pot => pot._InstanceId == potId) is { } pot
                ? AgentTools.GetAgentComponent<PlantComponent>(pot)
                : null;
    }

    /// <summary>Tend Garden: every chore of the home's pots in one patrol, and the chores one by one.</summary>
    public sealed class PlantChoreBatchManager(BattleLogicWorld world)
    {
        internal const int PlantAction = 1610, FertilizeAction = 1611;
        private const int Pests = 1613, Weeds = 1614, Water = 1615, Clear = 1616, Harvest = 1617, Uproot = 1618;

        public bool _IsUnlocked;

        public bool IsUnlocked() => _IsUnlocked;

        /// <summary>Lines up one chore at one pot for the role (worker 0) or a robot.</summary>
        public static void Dispatch(long potId, long workerId, int actionId)
        {
            var world = GameSingleton.Existing<BattleLogicWorld>();
            var role = world?._AgentManager?.GetLeadingRole();
            var plant = role?.PlantAt(potId);
            if (world is null || role is null || plant is null) return;
            world._ActionManager!.Enqueue(workerId == 0 ? role._InstanceId : workerId, actionId, potId, () => Act(world, role, plant, actionId));
        }

        /// <summary>The patrol: each pot's chores while stamina lasts, then the plant screen for each harvested pot when Replant is on.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBatchRequest()
        {
            var agents = world._AgentManager!;
            var role = agents.GetLeadingRole()!;
            var stamina = AgentTools.GetAgentComponent<AttributeComponent>(role)!;
            var harvested = new List<long>();
            var chores = 0;
            foreach (var pot in agents.GetAllFurnitures().Where(pot => pot._IsShow && agents.IsHomeMap(pot._MapConfigId)))
            {
                var plant = AgentTools.GetAgentComponent<PlantComponent>(pot);
                if (plant is null || world._PlantChoreManager!._claims.GetValueOrDefault(pot._InstanceId) != 0) continue;
                foreach (var chore in ChoresOf(plant))
                {
                    if (stamina.Stamina < world._ChoreCost) break;
                    stamina.Stamina -= world._ChoreCost;
                    Dispatch(pot._InstanceId, 0, chore);
                    chores++;
                    if (chore == Harvest) harvested.Add(pot._InstanceId);
                }
            }
            Console.WriteLine($"game> Tend Garden: {chores} chores lined up");
            if (world._Replant)
                foreach (var potId in harvested) OpenReplantPanel(potId);
        }

        /// <summary>The game's plant screen, opened for a harvested pot.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenReplantPanel(long potId) => Console.WriteLine($"game> plant screen opened for pot {potId}");

        private static IEnumerable<int> ChoresOf(PlantComponent plant)
        {
            if (plant._State == PlantState.Ripe) yield return Harvest;
            if (plant._State == PlantState.Withered) yield return Clear;
            if (plant._State == PlantState.Poor) yield return Uproot;
            if (plant._AnomalyFlags.HasFlag(PlantAnomaly.Pests)) yield return Pests;
            if (plant._AnomalyFlags.HasFlag(PlantAnomaly.Weeds)) yield return Weeds;
            if (plant._AnomalyFlags.HasFlag(PlantAnomaly.Dry)) yield return Water;
        }

        private static void Act(BattleLogicWorld world, LeadingRole role, PlantComponent plant, int actionId)
        {
            switch (actionId)
            {
                case Pests: plant._AnomalyFlags &= ~PlantAnomaly.Pests; break;
                case Weeds: plant._AnomalyFlags &= ~PlantAnomaly.Weeds; break;
                case Water: plant._AnomalyFlags &= ~PlantAnomaly.Dry; break;
                case Harvest when plant._State == PlantState.Ripe:
                    if (plant._Crop?.Gain is { Count: > 0 } gain) world._ItemManager!.Add(gain[0], role._InstanceId, 1);
                    plant.Clear();
                    break;
                case Clear when plant._State == PlantState.Withered:
                case Uproot when plant._State == PlantState.Poor:
                    plant.Clear();
                    break;
            }
            Console.WriteLine($"game> chore {actionId} done");
        }
    }
}
