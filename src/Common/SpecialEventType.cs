namespace TorleLix.Common;

/// <summary>The special event of response key "eventstatus" (EventStatus.Parse maps the server ids).</summary>
public enum SpecialEventType
{
    Unknown = 0,
    LegendaryDungeon = 1,
    Hellevator = 2,
    DrivingDungeon = 3,
    TravelingCircus = 4,
    WorldBoss = 6
}
