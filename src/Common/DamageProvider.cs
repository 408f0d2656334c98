namespace TorleLix.Common;

/// <summary>
/// Damage range of one fighter's normal hit against an opponent, before rage and crits.
/// </summary>
public class DamageProvider
{
    /// <summary>
    /// Weapon damage times: 1 + max(own/2, own − opponent's/2)/10 of the class's main attribute,
    /// the guild portal bonus, the weapon's elemental rune (up to 60%, less the opponent's
    /// resistance up to 70%), the opponent's armor reduction (armor · its ArmorMultiplier / own
    /// level %, capped at its MaxArmorReduction) and the class DamageMultiplier.
    /// </summary>
    public (double Minimum, double Maximum) CalculateDamage(IFightable main, IFightable opponent)
    {
        var config = ClassConfigurationProvider.Config[main.Class];
        var opponentConfig = ClassConfigurationProvider.Config[opponent.Class];

        double own = GetAttribute(main, config.MainAttribute);
        double other = GetAttribute(opponent, config.MainAttribute);
        var factor = 1 + Math.Max(own / 2, own - other / 2) / 10;

        factor *= 1 + main.GuildPortal / 100;

        var weapon = main.FirstWeapon;
        var resistance = weapon?.RuneType switch
        {
            RuneType.FireDamage => opponent.FireResistance,
            RuneType.ColdDamage => opponent.ColdResistance,
            RuneType.LightningDamage => opponent.LightningResistance,
            _ => (int?)null
        };
        if (resistance is { } res)
            factor *= 1 + (1 - Math.Min(res, 70) / 100.0) * Math.Min(weapon!.RuneValue, 60) / 100.0;

        var armorReduction = Math.Min(opponentConfig.MaxArmorReduction,
            opponent.Armor * opponentConfig.ArmorMultiplier / Math.Max(1, main.Level) / 100);
        factor *= (1 - armorReduction) * config.DamageMultiplier;

        var (min, max) = weapon is null ? GetUnarmedDamage(main.Level, config) : (weapon.MinDmg, weapon.MaxDmg);
        return (Math.Truncate(min * factor), Math.Truncate(max * factor));
    }

    /// <summary>
    /// Without a weapon: 1–2 up to level 10, then (level − 9) · 0.7 · WeaponMultiplier as the
    /// middle, with 2/3 and 4/3 of it as the bounds.
    /// </summary>
    private static (int, int) GetUnarmedDamage(int level, ClassConfiguration config)
    {
        if (level <= 10) return (1, 2);

        var raw = (level - 9) * 0.7 * config.WeaponMultiplier;
        return ((int)Math.Max(Math.Truncate(raw * 2 / 3), 1), (int)Math.Max(Math.Truncate(raw * 4 / 3), 2));
    }

    private static long GetAttribute(IFightable fightable, Skilltype attribute) => attribute switch
    {
        Skilltype.Strength => fightable.Strength,
        Skilltype.Dexterity => fightable.Dexterity,
        _ => fightable.Intelligence
    };
}
