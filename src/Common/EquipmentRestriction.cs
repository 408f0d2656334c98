/*
 * Pairs a three-level rarity filter for worn items with an extension that maps each level to its
 * resource text, falling back to the enum's own name for any other value.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// Determines what rarity of items you are willing to wear
/// </summary>
public enum EquipmentRestriction
{
    Everything,

    EpicAndLegendary,

    OnlyLegendary
}

public static class EquipmentRestrictionExtensions
{
    public static string ToLocalizedString(this EquipmentRestriction restriction)
    {
         // A value cast from an undefined number hits the discard arm, so it logs as that number
         // instead of failing.
         return restriction switch
        {
            EquipmentRestriction.Everything => Resources.EquipmentRestriction_Everything,
            EquipmentRestriction.EpicAndLegendary => Resources.EquipmentRestriction_EpicAndLegendary,
            EquipmentRestriction.OnlyLegendary => Resources.EquipmentRestriction_OnlyLegendary,
            _ => restriction.ToString()
        };
    }
}
