namespace TorleLix.Common;

/// <summary>
/// Interacts with the current room during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonRoomInteractCommand : Command
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LegendaryDungeonRoomInteractCommand"/> class.
    /// </summary>
    public LegendaryDungeonRoomInteractCommand() : base("IADungeonInteract", "50") { }
}
