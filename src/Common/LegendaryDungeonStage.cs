namespace TorleLix.Common;

/// <summary>
/// Stage of the legendary dungeon by server code; Unknown stands for a code this list lacks.
/// </summary>
public enum LegendaryDungeonStage
{
    Unknown = -1,
    NotEntered = 0,
    DoorSelect = 1,
    RoomReady = 2,
    RoomInteracted = 3,
    RoomReInteracted = 4,
    RoomSpecial = 5,
    RoomFinished = 6,
    Healing = 7,
    Finished = 8
}
