namespace TorleLix.Common;

/// <summary>
/// Accepts a Monster fight during the Legendary Dungeon.
/// </summary>
public sealed record LegendaryDungeonMonsterFightCommand : Command
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LegendaryDungeonMonsterFightCommand"/> class.
    /// </summary>
    public LegendaryDungeonMonsterFightCommand() : base("IADungeonInteract", "20") { }
}
