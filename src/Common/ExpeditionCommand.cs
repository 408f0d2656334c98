/*
 * Four expedition command records, each holding one value: a position for picking an encounter,
 * picking a reward or starting an expedition, and a skip type for skipping the wait.
 */
namespace TorleLix.Common;

public sealed record ExpeditionPickEncounterCommand : Command
{
    public ExpeditionPickEncounterCommand(int position) => Position = position;

    public int Position { get; init; }

    /// <summary>
    /// A Deconstruct with one out parameter lets a positional pattern such as
    /// ExpeditionPickEncounterCommand(var p) pull out Position; the other records follow the same
    /// shape.
    /// </summary>
    public void Deconstruct(out int Position)
    {
        Position = this.Position;
    }
}

public sealed record ExpeditionPickRewardCommand : Command
{
    public ExpeditionPickRewardCommand(int position) => Position = position;

    public int Position { get; init; }

    public void Deconstruct(out int Position)
    {
        Position = this.Position;
    }
}

public sealed record ExpeditionStartCommand : Command
{
    public ExpeditionStartCommand(int position) => Position = position;

    public int Position { get; init; }

    public void Deconstruct(out int Position)
    {
        Position = this.Position;
    }
}

public sealed record ExpeditionSkipWaitCommand : Command
{
    public ExpeditionSkipWaitCommand(SkipType typ) => Typ = typ;

    public SkipType Typ { get; init; }

    public void Deconstruct(out SkipType Typ)
    {
        Typ = this.Typ;
    }
}
