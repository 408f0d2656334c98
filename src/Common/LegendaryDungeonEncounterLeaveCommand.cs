namespace TorleLix.Common;

/// <summary>
/// Leaves the current room during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonEncounterLeaveCommand : Command
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LegendaryDungeonEncounterLeaveCommand"/> class.
    /// </summary>
    public LegendaryDungeonEncounterLeaveCommand() : base("IADungeonInteract", "42") { }
}
