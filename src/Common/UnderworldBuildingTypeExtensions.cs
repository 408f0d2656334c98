/*
 * Static lookups that turn an underworld building type into its display name, the HoD level it
 * needs, the resource it produces or the unit it recruits. UnderworldBuilding uses RequiredLevel
 * and the display name.
 */
#region

using TorleLix.Properties;

#endregion

namespace TorleLix.Common;

public static class UnderworldBuildingTypeExtensions
{
    #region Public Methods

    /// <summary>
    /// None gets fixed English text; any value not listed makes the switch expression throw
    /// SwitchExpressionException.
    /// </summary>
    public static string ToLocalizedString(this UnderworldBuildingType type)
    {
        return type switch
        {
            UnderworldBuildingType.None => "No Building",
            UnderworldBuildingType.HeartOfDarkness => Resources.UnderworldHeartOfDarkness,
            UnderworldBuildingType.Gate => Resources.UnderworldGate,
            UnderworldBuildingType.GoldPit => Resources.UnderworldGoldPit,
            UnderworldBuildingType.SoulExtractor => Resources.UnderworldSoulExtractor,
            UnderworldBuildingType.GoblinPit => Resources.UnderworldGoblinPit,
            UnderworldBuildingType.TortureChamber => Resources.UnderworldTortureChamber,
            UnderworldBuildingType.GladiatorTrainer => Resources.UnderworldGladiatorTrainer,
            UnderworldBuildingType.TrollBlock => Resources.UnderworldTrollBlock,
            UnderworldBuildingType.TimeMachine => Resources.UnderworldTimeMachine,
            UnderworldBuildingType.Keeper => Resources.UnderworldKeeper,
        };
    }

    /// <summary>
    /// Compared against the HoD level in RemainingBuildingPrerequisites. None maps to int.MaxValue,
    /// so no HoD level ever satisfies it and HeartOfDarkness is always reported.
    /// </summary>
    public static int RequiredLevel(this UnderworldBuildingType type)
    {
        return type switch
        {
            UnderworldBuildingType.None => int.MaxValue,
            UnderworldBuildingType.HeartOfDarkness => 0,
            UnderworldBuildingType.SoulExtractor => 0,
            UnderworldBuildingType.GoblinPit => 0,
            UnderworldBuildingType.Gate => 2,
            UnderworldBuildingType.TortureChamber => 2,
            UnderworldBuildingType.GladiatorTrainer => 3,
            UnderworldBuildingType.TrollBlock => 3,
            UnderworldBuildingType.GoldPit => 4,
            UnderworldBuildingType.TimeMachine => 5,
            UnderworldBuildingType.Keeper => 5,
        };
    }

    /// <summary>
    /// Only these three buildings produce something; this is the inverse of ProducingBuilding for
    /// those types, and every other type gives null.
    /// </summary>
    public static UnderworldResourceType? ProducedResource(this UnderworldBuildingType type)
    {
        return type switch
        {
            UnderworldBuildingType.SoulExtractor => UnderworldResourceType.Souls,
            UnderworldBuildingType.GoldPit => UnderworldResourceType.Gold,
            UnderworldBuildingType.TimeMachine => UnderworldResourceType.ALU,
            _ => null,
        };
    }

    /// <summary>
    /// Only these three buildings recruit units; every other building type gives null.
    /// </summary>
    public static UnderworldUnitType? RecruitableUnitType(this UnderworldBuildingType type)
    {
        return type switch
        {
            UnderworldBuildingType.GoblinPit => UnderworldUnitType.Goblin,
            UnderworldBuildingType.TrollBlock => UnderworldUnitType.Troll,
            UnderworldBuildingType.Keeper => UnderworldUnitType.Keeper,
            _ => null,
        };
    }

    #endregion
}
