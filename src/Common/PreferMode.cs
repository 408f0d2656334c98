/*
 * Goals that the choice of tasks can favour, from items to pets.
 */
namespace TorleLix.Common;

public enum PreferMode
{
    Normal,
    BetterItem,
    EpicItem,
    MonsterforSA,
    PlayEvents,
    KeysAndShards,
    ItemForWitch,
    RedQuests,
    MissingPet
}
