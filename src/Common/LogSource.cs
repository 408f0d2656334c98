namespace TorleLix.Common;

/// <summary>The part of the bot that wrote a log entry; the member name is also its resource key.</summary>
public enum LogSource
{
    Core,
    Account,
    RequestResponse,
    Remoting,
    Database,
    Tavern,
    CityGuard,
    Mushrooms,
    Arena,
    Dungeon,
    Portal,
    Guild,
    Mailbox,
    Rewards,
    WheelOfFurtune,
    DiceGame,
    Shop,
    Equipment,
    Blacksmith,
    Pet,
    Underworld,
    Hellevator,
    IdleGame,
    WorldBoss
}
