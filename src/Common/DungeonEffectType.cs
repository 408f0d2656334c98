namespace TorleLix.Common;

/// <summary>
/// Blessing or curse of the legendary dungeon by server code; 0 or less is an empty slot.
/// </summary>
public enum DungeonEffectType
{
    Unknown = -1,
    RoadToRecovery = 1,
    ElixirOfLife = 2,
    KeyMoment = 3,
    OneHitWonder = 4,
    LockPick = 5,
    DisarmTraps = 6,
    EscapeAssistant = 7,
    Raider = 8
}
