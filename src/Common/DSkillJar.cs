/*
 * Holds five named double skill values that stay fixed after construction, and converts them by
 * explicit cast into the whole-number SkillJar.
 */
namespace TorleLix.Common;

public readonly struct DSkillJar
{
    public readonly double Strength;
    public readonly double Dexterity;
    public readonly double Intelligence;
    public readonly double Endurance;
    public readonly double Luck;

    public DSkillJar(double str = 0, double dex = 0, double intl = 0, double end = 0, double luck = 0)
    {
        Strength = str;
        Dexterity = dex;
        Intelligence = intl;
        Endurance = end;
        Luck = luck;

    }

    public static readonly DSkillJar Empty = new DSkillJar();

    /// <summary>
    /// Each double is cast to long, which truncates toward zero, so 2.9 becomes 2 and -2.9 becomes
    /// -2.
    /// </summary>
    public static explicit operator SkillJar(DSkillJar sc) => new((long)sc.Strength, (long)sc.Dexterity, (long)sc.Intelligence, (long)sc.Endurance, (long)sc.Luck);
}
