using System;

namespace TorleLix.Common;

/// <summary>
/// Represents an encounter within a dungeon room. This is either a monster,
/// identified by <see cref="MonsterId"/>, or an object such as a chest,
/// crate, barrel or skeleton.
/// </summary>
public readonly record struct RoomEncounter(RoomEncounterType Type, int MonsterId) : IEquatable<RoomEncounter>
{
    /// <summary>
    /// Negative codes are monsters whose id is the negated code clamped to 0..65535, so -42 gives
    /// monster 42 and -70000 gives 65535. Other codes are objects with MonsterId 0, and any
    /// unlisted code, such as 3, gives Unknown.
    /// </summary>
    public static RoomEncounter Parse(long val) => val switch
    {
        < 0 => new(RoomEncounterType.Monster, (int)Math.Clamp(-val, 0L, 65535L)),
        0 => new(RoomEncounterType.BronzeChest, 0),
        1 => new(RoomEncounterType.SilverChest, 0),
        2 => new(RoomEncounterType.EpicChest, 0),
        100 => new(RoomEncounterType.Crate1, 0),
        101 => new(RoomEncounterType.Crate2, 0),
        102 => new(RoomEncounterType.Crate3, 0),
        300 => new(RoomEncounterType.MageSkeleton, 0),
        301 => new(RoomEncounterType.WarriorSkeleton, 0),
        400 => new(RoomEncounterType.Barrel, 0),
        500 => new(RoomEncounterType.MimicChest, 0),

        600 => new(RoomEncounterType.SacrificialChest, 0),
        601 => new(RoomEncounterType.CurseChest, 0),
        602 => new(RoomEncounterType.PrizeChest, 0),
        603 => new(RoomEncounterType.SatedChest, 0),

        _ => new(RoomEncounterType.Unknown, 0)
    };
}
