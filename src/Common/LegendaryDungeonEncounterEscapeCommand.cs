namespace TorleLix.Common;

/// <summary>
/// Accepts to flee a Character (Blacksmith, Trader, etc) encounter during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonEncounterEscapeCommand : Command
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LegendaryDungeonEncounterEscapeCommand"/> class.
    /// </summary>
    public LegendaryDungeonEncounterEscapeCommand() : base("IADungeonInteract", "41") { }
}
