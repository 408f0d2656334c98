/*
 * Computes a critical hit chance from the attacker's luck against the opponent's level, capped at
 * a maximum.
 */
namespace TorleLix.Common;

public class CritChanceProvider
{
    public double CalculateCritChance(IFightable main, IFightable opponent, double cap = 0.5, double critBonus = 0)
    {
        return Math.Min(cap, (main.Luck * 5.0 / (opponent.Level * 2) / 100.0) + critBonus);
    }
}
