namespace TorleLix.Common;

/// <summary>Fortress units, sent as their value.</summary>
public enum FortressUnitType
{
    Soldier = 1,
    Magicians = 2,
    Archer = 3
}
