/*
 * Rune kinds by code, paired with a value in Rune. MaxValue gives the cap that a kind's values
 * reach summed over all items, and 0 for None or any code the switch does not name.
 */
namespace TorleLix.Common;

public enum RuneType
{
    None = 0,
    QuestGold = 1,
    EpicChance = 2,
    ItemQuality = 3,
    QuestXP = 4,
    ExtraHitPoints = 5,
    FireResistance = 6,
    ColdResistence = 7,
    LightningResistance = 8,
    TotalResistence = 9,
    FireDamage = 10,
    ColdDamage = 11,
    LightningDamage = 12
}

/// <summary>
/// The three elemental kinds share their caps: each resistance reaches 75 and each damage 60, while
/// total resistance stops at 25.
/// </summary>
public static class RuneTypeExtensions
{
    /// <summary>
    /// The most a rune type adds up to over all items.
    /// </summary>
    public static int MaxValue(this RuneType type) => type switch
    {
        RuneType.QuestGold => 50,
        RuneType.EpicChance => 50,
        RuneType.ItemQuality => 5,
        RuneType.QuestXP => 10,
        RuneType.ExtraHitPoints => 15,
        RuneType.FireResistance or RuneType.ColdResistence or RuneType.LightningResistance => 75,
        RuneType.TotalResistence => 25,
        RuneType.FireDamage or RuneType.ColdDamage or RuneType.LightningDamage => 60,
        _ => 0
    };
}
