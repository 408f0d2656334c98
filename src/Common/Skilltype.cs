namespace TorleLix.Common;

/// <summary>
/// The five attributes in the order the server lists them.
/// </summary>
public enum Skilltype
{
    Strength = 1,
    Dexterity = 2,
    Intelligence = 3,
    Endurance = 4,
    Luck = 5
}
