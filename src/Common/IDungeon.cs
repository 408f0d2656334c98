namespace TorleLix.Common;

/// <summary>
/// What a dungeon and a pet dungeon share.
/// </summary>
public interface IDungeon
{
    DungeonType Type { get; }
    bool IsUnlocked { get; set; }
    int Progress { get; set; }
    bool Completed { get; }
    bool IsOpen { get; }
    DateTime NextFreeAttempt();
    void enterManual();
}
