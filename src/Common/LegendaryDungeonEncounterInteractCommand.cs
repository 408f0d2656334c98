namespace TorleLix.Common;

/// <summary>
/// Accepts a Character interaction (Blacksmith, Trader, etc) during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonEncounterInteractCommand : Command
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LegendaryDungeonEncounterInteractCommand"/> class.
    /// </summary>
    public LegendaryDungeonEncounterInteractCommand() : base("IADungeonInteract", "40") { }
}
