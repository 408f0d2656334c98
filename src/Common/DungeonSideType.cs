/*
 * Dungeon side; GetSideType returns None for portals, pet dungeons and other dungeons outside both
 * ranges.
 */
namespace TorleLix.Common;

public enum DungeonSideType
{
    None,
    Light,
    Shadow,
    Class
}
