namespace TorleLix.Common;

/// <summary>
/// What a legendary dungeon room holds (see RoomEncounter.Parse).
/// </summary>
public enum RoomEncounterType
{
    Unknown,
    Monster,
    BronzeChest,
    SilverChest,
    EpicChest,
    Crate1,
    Crate2,
    Crate3,
    MageSkeleton,
    WarriorSkeleton,
    Barrel,
    MimicChest,
    SacrificialChest,
    CurseChest,
    PrizeChest,
    SatedChest,
    Fiend
}
