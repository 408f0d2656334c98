/*
 * Maps a companion onto its class id; any value other than Warrior or Mage, even an undefined one,
 * becomes Scout.
 */
namespace TorleLix.Common;

public static class CompanionClassExtensions
{
    public static ClassType AsClassType(this CompanionClass companionClass) => companionClass switch
    {
        CompanionClass.Warrior => ClassType.Warrior,
        CompanionClass.Mage => ClassType.Mage,
        _ => ClassType.Scout
    };
}
