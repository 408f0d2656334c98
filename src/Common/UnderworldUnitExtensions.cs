/*
 * Maps each underworld unit type to its localized display name and to the building type that
 * produces it. The tasker uses these to word log messages and to check that a unit's producing
 * building has been built.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public static class UnderworldUnitExtensions
{
    public static string ToLocalizedString(this UnderworldUnitType unit)
    {
        return unit switch
        {
            UnderworldUnitType.Goblin => Resources.UnderworldGoblin,
            UnderworldUnitType.Troll => Resources.UnderworldTroll,
            UnderworldUnitType.Keeper => Resources.UnderworldKeeper,
        };
    }

    public static UnderworldBuildingType ProducingBuilding(this UnderworldUnitType unit)
    {
        return unit switch
        {
            UnderworldUnitType.Goblin => UnderworldBuildingType.GoblinPit,
            UnderworldUnitType.Troll => UnderworldBuildingType.TrollBlock,
            UnderworldUnitType.Keeper => UnderworldBuildingType.Keeper,
        };
    }
}
