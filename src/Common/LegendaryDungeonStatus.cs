namespace TorleLix.Common;

/// <summary>
/// What the legendary dungeon asks for next (see LegendaryDungeonEvent.GetStatus).
/// </summary>
public enum LegendaryDungeonStatus
{
    Unknown,
    Unavailable,
    NotEntered,
    TakeItem,
    DoorSelect,
    PickGem,
    Room,
    Healing,
    Ended
}
