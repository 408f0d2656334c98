namespace TorleLix.Common;

/// <summary>
/// A move in the rock-paper-scissors room, as the server takes it.
/// </summary>
public enum RPSChoice
{
    Rock = 1,
    Paper = 2,
    Scissors = 3
}
