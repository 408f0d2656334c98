namespace TorleLix.Common;

/// <summary>
/// Three steps each carry only a Position but stay distinct types, so a handler can tell them
/// apart.
/// </summary>
public sealed record ExpeditionPickEncounterCommand : Command
{
    public int Position { get; init; }

    public void Deconstruct(out int Position)
    {
        Position = this.Position;
    }
}

public sealed record ExpeditionPickRewardCommand : Command
{
    public int Position { get; init; }

    public void Deconstruct(out int Position)
    {
        Position = this.Position;
    }
}

public sealed record ExpeditionStartCommand : Command
{
    public int Position { get; init; }

    public void Deconstruct(out int Position)
    {
        Position = this.Position;
    }
}

/// <summary>
/// Typ keeps the enum's default unless set in an initializer.
/// </summary>
public sealed record ExpeditionSkipWaitCommand : Command
{
    public SkipType Typ { get; init; }

    public void Deconstruct(out SkipType Typ)
    {
        Typ = this.Typ;
    }
}
