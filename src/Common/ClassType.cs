namespace TorleLix.Common;

/// <summary>
/// The server's class id; All (0) marks class-neutral items.
/// </summary>
public enum ClassType
{
    All = 0,
    Warrior = 1,
    Mage = 2,
    Scout = 3,
    Assassin = 4,
    BattleMage = 5,
    Berserker = 6,
    DemonHunter = 7,
    Druid = 8,
    Bard = 9,
    Necromancer = 10,
    Paladin = 11,
    PlagueDoctor = 12,
    BloodWeaver = 13
}

public static class ClassTypeExtension
{
    extension(ClassType classType)
    {
        public ClassConfiguration Config => ClassConfigurationProvider.Config[classType];
    }

    /// <summary>
    /// The base class (Warrior, Mage or Scout) whose main attribute the class shares.
    /// </summary>
    public static ClassType MainClassType(this ClassType classType) => classType is ClassType.All
        ? classType
        : classType.Config.MainAttribute switch
        {
            Skilltype.Strength => ClassType.Warrior,
            Skilltype.Dexterity => ClassType.Scout,
            _ => ClassType.Mage
        };

    /// <summary>
    /// The class of the weapons the class wields: those of its base class.
    /// </summary>
    public static ClassType WeaponClass(this ClassType classType) => classType.MainClassType();
}
