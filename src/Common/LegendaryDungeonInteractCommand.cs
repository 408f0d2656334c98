using System.Diagnostics.CodeAnalysis;

namespace TorleLix.Common;

/// <summary>
/// Interacts with a character (blacksmith, scrapbooker, etc.) during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonInteractCommand : Command
{
    [SetsRequiredMembers]
    public LegendaryDungeonInteractCommand(int val) : base("IADungeonInteract", val.ToString()) => Val = val;

    /// <summary>
    /// The value to send back to the server when interacting with the character.
    /// For a blacksmith, this is weapon or shield. For a scrapbooker, this is scrapbook or potion. For a trader and the flee options, this is left or right.
    /// </summary>
    public required int Val { get; init; }
}
