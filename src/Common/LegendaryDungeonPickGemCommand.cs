using System.Diagnostics.CodeAnalysis;

namespace TorleLix.Common;

/// <summary>
/// Chooses a Gem of Fate during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonPickGemCommand : Command
{
    [SetsRequiredMembers]
    public LegendaryDungeonPickGemCommand(GemOfFateType gemType) => GemType = gemType;

    /// <summary>
    /// The type of Gem of Fate chosen.
    /// </summary>
    public required GemOfFateType GemType { get; init; }
}
