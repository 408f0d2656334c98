namespace TorleLix.Common;

/// <summary>
/// A tower companion of an account: its own level, class and equipment; the rest of its fighting
/// values come from the account (UpgradeableFighter).
/// </summary>
public class Companion : Player, IEquippable, IFightable
{
    public Companion(Account account, ClassType classType) : base(account.Server)
    {
        Account = account;
        Class = classType;
        Name = classType switch
        {
            ClassType.Scout => "Kunigunde",
            ClassType.Warrior => "Bert",
            _ => "Mark"
        };
    }

    public Account Account { get; }

    public new bool IsCompanion => true;

    public ClassType GetClass() => Class;
}
