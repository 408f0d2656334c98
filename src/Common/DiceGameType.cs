namespace TorleLix.Common;

/// <summary>How a dice game is paid, by server code; None means it cannot be paid.</summary>
public enum DiceGameType
{
    None = 0,
    Free = 1,
    Mushrooms = 2,
    Hourglass = 3
}
