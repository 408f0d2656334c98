namespace TorleLix.Common;

/// <summary>
/// The three tower companions; the value is the companion's block index in the tower save and in
/// the companion equipment list (Response).
/// </summary>
public enum CompanionClass
{
    Warrior,
    Mage,
    Scout
}
