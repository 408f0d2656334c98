/*
 * Maps each fortress unit type to its localized display name and to the building that trains it.
 * Both switches cover only Soldier, Magicians and Archer.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public static class FortressUnitTypeExtension
{
    /// <summary>
    ///     Converts a FortressUnitType to its localized string
    /// </summary>
    /// <param name="unit">The FortressUnitType to be translated</param>
    /// <returns>A localized string</returns>
    public static string ToLocalizedString(this FortressUnitType unit)
    {
        return unit switch
        {
            FortressUnitType.Soldier => Resources.FortressSoldier,
            FortressUnitType.Magicians => Resources.FortressMagicians,
            FortressUnitType.Archer => Resources.FortressArcher
        };
    }

    /// <summary>
    /// FortressTasker uses this mapping to avoid training or upgrading a unit while its training
    /// building is being upgraded.
    /// </summary>
    public static FortressBuildingType TrainingsBuilding(this FortressUnitType unitType)
    {
        return unitType switch
        {
            FortressUnitType.Archer => FortressBuildingType.Guild,
            FortressUnitType.Magicians => FortressBuildingType.MagicTower,
            FortressUnitType.Soldier => FortressBuildingType.Barracks
        };
    }
}
