/*
 * Hall-of-fame guild command carrying a position, a name and two guild counts, built through
 * overloads that all pass into the four-argument constructor.
 */
namespace TorleLix.Common;

public sealed partial record HallOfFameGuildCommand : Command
{
    public int Position { get; init; }

    public string Name { get; init; }

    public int GuildBefore { get; init; }

    public int GuildAfter { get; init; }

    /// <summary>
    /// With a single int argument this overload wins over the rank one, so new
    /// HallOfFameGuildCommand(5) gives GuildBefore 5, GuildAfter 15, Position -1 and an empty Name.
    /// </summary>
    public HallOfFameGuildCommand(int guildBefore = 15, int guildAfter = 15)
        : this(-1, "", guildBefore, guildAfter) { }

    /// <summary>
    /// Giving a name fixes Position at 0.
    /// </summary>
    public HallOfFameGuildCommand(string name, int guildBefore = 15, int guildAfter = 15)
        : this(0, name, guildBefore, guildAfter) { }

    /// <summary>
    /// Chosen only when all three ints are given: (3, 10, 10) gives Position 3 and an empty Name.
    /// </summary>
    public HallOfFameGuildCommand(int rank, int guildBefore, int guildAfter)
        : this(rank, "", guildBefore, guildAfter) { }

    public HallOfFameGuildCommand(int position, string name, int guildBefore, int guildAfter)
        => (Position, Name, GuildBefore, GuildAfter) = (position, name, guildBefore, guildAfter);

    public void Deconstruct(out int Position, out string Name, out int GuildBefore, out int GuildAfter)
    {
        Position = this.Position;
        Name = this.Name;
        GuildBefore = this.GuildBefore;
        GuildAfter = this.GuildAfter;
    }
}
