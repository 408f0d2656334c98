/*
 * Maps each of the five skill types to its localized resource name and to the potion type that
 * raises it.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public static class SkilltypeExtensions
{
    /// <summary>
    /// The switch has no default arm, so any other enum value throws a SwitchExpressionException at
    /// runtime.
    /// </summary>
    public static string LocalizedName(this Skilltype skillType)
        => skillType switch
        {
            Skilltype.Strength => Resources.Strength,
            Skilltype.Dexterity => Resources.Dexterity,
            Skilltype.Intelligence => Resources.Intelligence,
            Skilltype.Endurance => Resources.Endurance,
            Skilltype.Luck => Resources.Luck
        };

    /// <summary>
    /// Endurance maps to the Constitution potion, while the other four skills use the potion of the
    /// same name.
    /// </summary>
    public static PotionType GetPotionType(this Skilltype skillType)
        => skillType switch
        {
            Skilltype.Strength => PotionType.Strength,
            Skilltype.Dexterity => PotionType.Dexterity,
            Skilltype.Intelligence => PotionType.Intelligence,
            Skilltype.Endurance => PotionType.Constitution,
            Skilltype.Luck => PotionType.Luck
        };
}
