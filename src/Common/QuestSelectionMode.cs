namespace TorleLix.Common;

/// <summary>What the tavern picks quests by.</summary>
public enum QuestSelectionMode
{
    None = 0,
    XP = 1,
    Gold = 2,
    Time = 3,
    Smart = 4
}
