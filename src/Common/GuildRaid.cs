namespace TorleLix.Common;

/// <summary>
/// One guild raid of the raid resource: its monsters, its boss, its gold price and its id.
/// </summary>
public sealed class GuildRaid(GuildRaidType type, List<Monster> monsters, Monster boss, int gold, int id)
{
    public GuildRaidType Type { get; } = type;
    public List<Monster> Monsters { get; } = monsters;
    public Monster Boss { get; } = boss;
    public int Gold { get; } = gold;
    public int Id { get; } = id;
}
