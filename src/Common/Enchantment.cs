/*
 * Bit flags, so one value holds several enchantments; None is empty.
 */
namespace TorleLix.Common;

[Flags]
public enum Enchantment
{
    None = 0,
    SwordOfVengeance = 1 << 0,
    ShadowOfTheCowboy = 1 << 1,
    ThirstyWanderer = 1 << 2
}
