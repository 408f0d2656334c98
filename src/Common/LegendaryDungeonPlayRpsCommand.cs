using System.Diagnostics.CodeAnalysis;

namespace TorleLix.Common;

/// <summary>
/// Plays a round of Rock-Paper-Scissors during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonPlayRpsCommand : Command
{
    [SetsRequiredMembers]
    public LegendaryDungeonPlayRpsCommand(RPSChoice choice) => Choice = choice;

    /// <summary>
    /// The choice to play in Rock-Paper-Scissors
    /// </summary>
    public required RPSChoice Choice { get; init; }
}
