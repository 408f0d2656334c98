/*
 * Bit flags; combine classes with | to exclude several at once.
 */
namespace TorleLix.Common;

[Flags]
public enum ExcludeClass
{
    None = 0,
    Warrior = 1,
    Mage = 2,
    Scout = 4
}
