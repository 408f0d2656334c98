/*
 * Plain data holders: RawWeapon carries a weapon's damage range and damage rune, and
 * DungeonMonsterRuneBonuses carries a monster's rune damage and elemental resistances.
 */
namespace TorleLix.Common;

public class RawWeapon
{
    public int RuneValue { get; set; }
    public RuneType RuneType { get; set; }
    public int MaxDmg { get; set; }

    public int MinDmg { get; set; }
    
}

public class DungeonMonsterRuneBonuses
{
    public int DamageBonus { get; set; }
    
    public RuneType DamageRuneType { get; set; }
    
    public int LightningResistance { get; set; }
    
    public int FireResistance { get; set; }
    
    public int ColdResistance { get; set; }
}
