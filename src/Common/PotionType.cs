/*
 * Potion kinds; the tens digit of a potion code (see Potion.GetPotionType).
 */
namespace TorleLix.Common;

public enum PotionType
{
    None = 0,
    Strength = 1,
    Dexterity = 2,
    Intelligence = 3,
    Constitution = 4,
    Luck = 5,
    Eternal_Life = 6
}
