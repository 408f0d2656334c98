#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace TorleLix.Common;

/// <summary>
/// Command used to move an item from a backpack position into the character's inventory.
/// </summary>
public sealed record class PushToInventoryCommand(int PosInInventory, BagPosition PosInBackpack, int Target) : Command(
        nameof(PushToInventoryCommand),
        string.Join("/", PosInInventory + 1, PosInBackpack.RawIndex + 1, Target)) { }
