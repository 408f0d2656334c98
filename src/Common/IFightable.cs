namespace TorleLix.Common;

/// <summary>
/// A fighter as FightSimulator sees it; FightableContextFactory builds its fight context from these values.
/// </summary>
public interface IFightable
{
    ClassType Class { get; }
    int Level { get; }
    long Strength { get; }
    long Dexterity { get; }
    long Intelligence { get; }
    long Luck { get; }
    long Health { get; }
    int Armor { get; }
    RawWeapon? FirstWeapon { get; }
    int Reaction { get; }
    double CritMultiplier { get; }
    int LightningResistance { get; }
    int FireResistance { get; }
    int ColdResistance { get; }
    double GuildPortal { get; }
    int Gladiator { get; }
}
