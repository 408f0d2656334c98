/*
 * Numbered from 1, so the type's default value 0 names no unit.
 */
namespace TorleLix.Common;

public enum UnderworldUnitType
{
    Goblin = 1,
    Troll = 2,
    Keeper = 3
}
