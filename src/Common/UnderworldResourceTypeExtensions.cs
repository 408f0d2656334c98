/*
 * Maps each underworld resource type to its display name and to the building that produces it;
 * Gather uses ProducingBuilding to find its parent building. None gets fixed text and the None
 * building, and any unlisted value makes the switch throw.
 */
using TorleLix.Properties;

namespace TorleLix.Common
{
    public static class UnderworldResourceTypeExtensions
    {
        public static string ToLocalizedString(this UnderworldResourceType resourceType) => resourceType switch
        {
            UnderworldResourceType.Gold => Resources.UnderworldGold,
            UnderworldResourceType.Souls => Resources.UnderworldSouls,
            UnderworldResourceType.ALU => Resources.UnderworldALU,
            UnderworldResourceType.None => "No resource",
        };

        public static UnderworldBuildingType ProducingBuilding(this UnderworldResourceType resourceType) => resourceType switch
        {
            UnderworldResourceType.Gold => UnderworldBuildingType.GoldPit,
            UnderworldResourceType.Souls => UnderworldBuildingType.SoulExtractor,
            UnderworldResourceType.ALU => UnderworldBuildingType.TimeMachine,
            UnderworldResourceType.None => UnderworldBuildingType.None,
        };
    }
}
