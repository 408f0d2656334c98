namespace TorleLix.Common;

/// <summary>
/// Gem of fate by server code; Unknown stands for a code this list lacks.
/// </summary>
public enum GemOfFateType
{
    Unknown = -1,
    SoulOfTheRabbit = 1,
    GreasyHealingStone = 2,
    EmeraldOfTheExplorer = 3,
    PendantOfTheKeyMaster = 4,
    SpyingGem = 5,
    EyeOfTheBull = 6,
    BoulderOfGreed = 7,
    HopeOfTheThirstyOne = 8,
    DiamondOfTheTimetraveler = 9,
    CrownJewelOfTheDevil = 10,
    TreasureOfTheHero = 11,
    PearlOfTheMasochist = 12,
    BoulderOfTheGambler = 13,
    KidneyStoneOfDetermination = 14,
    ErraticBoulderOfTheHip = 15,
    SaphireOfTheMisadventurer = 16,
    OldSacrificialStone = 17,
    BloodDropOfSacrifice = 18,
    CursedMoonstone = 19,
    CursedPearl = 20,
    RustyHealingStone = 21,
    PebbleOfDeceit = 22,
    LodeStone = 23
}
