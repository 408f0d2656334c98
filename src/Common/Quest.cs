namespace TorleLix.Common;

/// <summary>
/// One quest offer of the tavern, built from a block of the "adventure" value
/// (see <see cref="Tavern.UpdateFromAdventure"/>). Gold arrives in copper, so 12345 is 123.45.
/// </summary>
public sealed class Quest(
    Account account,
    int index,
    long duration,
    double aluCostPerc,
    long experience,
    QuestLocation location,
    int aluSec,
    int gold)
{
    /// <summary>Slot of the offer, 1 to 3, as the start command takes it.</summary>
    public int Index { get; } = index;

    /// <summary>Length in seconds; one minute costs one ALU.</summary>
    public int AluSec { get; } = aluSec;

    public long Duration { get; } = duration;

    public double AluCostPercent { get; } = aluCostPerc;

    public double Gold { get; } = gold / 100.0;

    public long Experience { get; } = experience;

    public QuestLocation QuestLocation { get; } = location;

    public int MonsterId { get; init; }

    public bool RedQuest { get; init; }

    public Item? Item { get; set; }

    /// <summary>Gold per minute of ALU.</summary>
    public double GoldRatio => AluSec > 0 ? Gold / (AluSec / 60.0) : 0;

    /// <summary>Experience per minute of ALU.</summary>
    public double ExperienceRatio => AluSec > 0 ? Experience / (AluSec / 60.0) : 0;
}
