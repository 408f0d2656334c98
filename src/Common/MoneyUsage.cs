namespace TorleLix.Common;

/// <summary>
/// What gold is saved for.
/// </summary>
public enum MoneyUsage
{
    BetterItem,
    SpecialItem,
    EnchantItem,
    Mount,
    FortressBuilding,
    UnderworldBuilding
}
