namespace TorleLix.Common;

/// <summary>
/// Whose equipment a blacksmith upgrade is for.
/// </summary>
public enum EquipmentInventory
{
    Player = 1,
    WarriorCompanion = 2,
    MageCompanion = 3,
    ScoutCompanion = 4
}
