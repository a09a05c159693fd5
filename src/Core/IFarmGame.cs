namespace FarmHub.Core;

/// <summary>
/// The game as a press sees it: one read of the farm, and the acts that line work up in it.
/// Every act answers whether the game took it.
/// </summary>
public interface IFarmGame
{
    FarmRead? Read();
    bool Plant(long potId, int plantId, int seedCount, int seedItemId, int fertId);
    bool Fertilize(long potId, int fertId);
    bool Tend(long potId, TendAction action);
    bool TendAll();
    bool SetRobotTier(long robotId, int tier, int seedId, int fertId);
}

/// <summary>The chores a pot can ask for.</summary>
public enum TendAction
{
    Pests,
    Weeds,
    Water,
    Clear,
    Harvest,
    Uproot,
}
