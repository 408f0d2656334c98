using System.Diagnostics.CodeAnalysis;

namespace TorleLix.Common;

/// <summary>
/// Takes an item from the Trader or from the Boss item selection room during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonTakeItemCommand : Command
{
    [SetsRequiredMembers]
    public LegendaryDungeonTakeItemCommand(int itemIdx, BagPosition slot, Item item) => (ItemIdx, Slot, Item) = (itemIdx, slot, item);

    /// <summary>
    /// The <see cref="Item.IdentIndex"/> of the item the player wants to take.
    /// </summary>
    public required int ItemIdx { get; init; }

    /// <summary>
    /// The slot where the item will be placed.
    /// </summary>
    public required BagPosition Slot { get; init; }

    /// <summary>
    /// The item to take.
    /// </summary>
    public required Item Item { get; init; }
}
