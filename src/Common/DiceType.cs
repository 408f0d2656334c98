namespace TorleLix.Common;

/// <summary>
/// Faces of a die by server code. RollAgain (0) marks a die to roll again; a reward code is the
/// face plus one. None ends a priority list and is no face.
/// </summary>
public enum DiceType
{
    RollAgain = 0,
    Mushroom = 1,
    Gold = 2,
    LuckyCoins = 3,
    Wood = 4,
    Stone = 5,
    Souls = 6,
    Arcane = 7,
    Metal = 8,
    Hourglass = 9,
    None = 100
}
