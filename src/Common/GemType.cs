/*
 * Gem kinds, each its own bit, so one value can hold several.
 */
namespace TorleLix.Common;

[Flags]
public enum GemType
{
    None = 0,
    Strength = 1 << 0,
    Dexterity = 1 << 1,
    Intelligence = 1 << 2,
    Constitution = 1 << 3,
    /// <summary>
    /// Strength | Luck gives 1 + 16 = 17.
    /// </summary>
    Luck = 1 << 4,
    All = 1 << 5,
    Legendary = 1 << 6,
    Unknown = 1 << 7
}
