namespace TorleLix.Common;

/// <summary>
/// Room of the legendary dungeon by server code; Unknown stands for a code this list lacks.
/// </summary>
public enum RoomType
{
    Unknown = -1,
    Empty = 1,
    Encounter = 2,
    Generic = 3,
    BossRoom = 4,
    FinalBossRoom = 5,
    FountainOfLife = 6,
    HoleInTheFloor = 7,
    PileOfRocks = 8,
    TheFloorIsLava = 9,
    DungeonNarrator = 10,
    FloodedRoom = 11,
    UnlockedSarcophagus = 12,
    PileOfWood = 13,
    SoulBath = 14,
    ArcaneSplintersCave = 15,
    Armory = 16,
    UndeadFiend = 17,
    Valaraukar = 18,
    WheelOfFortune = 19,
    BetaRoom = 20,
    FlyingTube = 21,
    RainbowRoom = 22,
    PigRoom = 23,
    MonsterCat1 = 24,
    MonsterCat2 = 25,
    KeyMasterShop = 26,
    SpiderWeb = 27,
    KeyToFailureShop = 28,
    WishingWell = 29,
    Sewers = 30,
    LockerRoom = 31,
    AuctionHouse = 32,
    RockPaperScissors = 33
}
