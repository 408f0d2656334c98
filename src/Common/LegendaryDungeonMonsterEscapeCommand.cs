namespace TorleLix.Common;

/// <summary>
/// Accepts a Monster escape during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonMonsterEscapeCommand : Command
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LegendaryDungeonMonsterEscapeCommand"/> class.
    /// </summary>
    public LegendaryDungeonMonsterEscapeCommand() : base("IADungeonInteract", "21") { }
}
