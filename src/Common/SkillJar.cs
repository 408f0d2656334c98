/*
 * Holds five whole-number skill values that stay fixed after construction and serves as the input
 * record for Skills.
 */
namespace TorleLix.Common;

public readonly struct SkillJar
{
    public readonly long Strength;
    public readonly long Dexterity;
    public readonly long Intelligence;
    public readonly long Endurance;
    public readonly long Luck;

    public SkillJar(long str = 0, long dex = 0, long intl = 0, long end = 0, long luck = 0)
    {
        Strength = str;
        Dexterity = dex;
        Intelligence = intl;
        Endurance = end;
        Luck = luck;
    }

    /// <summary>
    /// default sets every field to zero, the same result as calling the constructor with no
    /// arguments.
    /// </summary>
    public static SkillJar Empty => default;
}
