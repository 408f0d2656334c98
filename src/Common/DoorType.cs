namespace TorleLix.Common;

/// <summary>
/// Door of the legendary dungeon by server code; Unknown stands for a code this list lacks.
/// </summary>
public enum DoorType
{
    Unknown = -1,
    Boss1 = 1,
    Boss2 = 2,
    EpicDoor = 3,
    GoldenDoor = 4,
    KeyMasterShop = 5,
    BlessingDoor = 6,
    Wheel = 7,
    OpenDoor = 8,
    TrialRoomExit = 9,
    Wood = 10,
    Stone = 11,
    Souls = 12,
    Metal = 13,
    Arcane = 14,
    QuicksandGlasses = 15,
    Monster1 = 16,
    Monster2 = 17,
    Monster3 = 18,
    TrialRoom1 = 19,
    TrialRoom2 = 20,
    TrialRoom3 = 21,
    TrialRoom4 = 22,
    TrialRoom5 = 23,
    MysteryDoor = 24,
    LockedDoor = 25,
    DoubleLockedDoor = 26,
    SacrificialDoor = 27,
    CursedDoor = 28
}
