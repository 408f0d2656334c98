namespace TorleLix.Common;

/// <summary>
/// Which worn item the blacksmith upgrades first; Cheapest is the default.
/// </summary>
public enum UpgradePriority
{
    Cheapest,
    BiggestBonus,
    CostEffective,
    Even
}
