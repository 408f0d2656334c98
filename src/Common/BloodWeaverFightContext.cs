/*
 * Plugs its own methods into the base class's attack and hit-taking delegate slots, and picks the
 * attack routine by the opponent's class. Against a Mage it lands one plain hit per turn and dies
 * at zero health. Against any other class it adds a damage-over-time tick, a self-wounding bonus
 * hit and one revival that turns on the seal state. Every hit and the revival take the round
 * counter by ref, so each one advances it.
 */
namespace TorleLix.Common;

public class BloodWeaverFightContext : FightableContextBase
{
    private bool DeathSealActive { get; set; }
    private int DotRemainingRounds { get; set; }
    private readonly bool _opponentIsMage;
    
    public BloodWeaverFightContext(ClassType enemyClass)
    {
        _opponentIsMage = enemyClass == ClassType.Mage;
        if (_opponentIsMage)
        {
            AttackImplementation = MageAttackImpl;
        }
        else
        {
            AttackImplementation = AttackImpl;
        }

        TakeAttackImplementation = TakeAttackImpl;
        WillTakeAttackImplementation = WillTakeAttackImpl;
    }

    public override void ResetState()
    {
        DeathSealActive = false;
        DotRemainingRounds = 0;
        base.ResetState();
    }
    
    /// <summary>
    /// Returns true as soon as the target dies. A pending tick deals 15% of a normal hit and uses
    /// its own round before the main hit.
    /// </summary>
    private bool AttackImpl(IAttackTakable target, ref int round)
    {
        if (DotRemainingRounds > 0)
        {
            round++;
            DotRemainingRounds--;

            double dotDamage =
                CalculateNormalHitDamage(MinimumDamage, MaximumDamage, round, CritChance, CritMultiplier, Random) * 0.15;
            if (target.TakeAttackImplementation(dotDamage, ref round))
            {
                return true;
            }
        }

        round++;
        bool died = false;
        if (target.WillTakeAttackImplementation())
        {
            double damage =
                CalculateNormalHitDamage(MinimumDamage, MaximumDamage, round, CritChance, CritMultiplier, Random);
            died = target.TakeAttackImplementation(damage, ref round);

            // Only after revival, and only with no tick running, 20% of accepted main hits arm two
            // more ticks for the next two attacks.
            if (DeathSealActive && DotRemainingRounds == 0 && Random.NextDouble() < 0.2)
            {
                DotRemainingRounds = 2;
            }
        }

        if (died)
        {
            return true;
        }

        // At 100 health the bonus hit costs 10 health. It is tried at a 30% chance, only before
        // revival, and only while health is above that cost.
        double selfDamage = Health * 0.1;
        if (!DeathSealActive && Health > selfDamage && Random.NextDouble() < 0.3)
        {
            Health -= selfDamage;
            round++;
            if (target.WillTakeAttackImplementation())
            {
                double damage2 =
                    CalculateNormalHitDamage(MinimumDamage, MaximumDamage, round, CritChance, CritMultiplier, Random);
                if (target.TakeAttackImplementation(damage2, ref round))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool TakeAttackImpl(double damage, ref int round)
    {
        Health -= damage;
        if (Health > 0)
        {
            return false;
        }

        if (_opponentIsMage || DeathSealActive)
        {
            return true;
        }

        // This is the first lethal hit against a non-Mage. The fighter revives at half MaxHealth
        // and spends a round doing it.
        DeathSealActive = true;
        Health = MaxHealth * 0.5;
        round++;

        return false;
    }

    private bool MageAttackImpl(IAttackTakable target, ref int round)
    {
        round++;
        double damage = CalculateNormalHitDamage(MinimumDamage, MaximumDamage, round, CritChance, CritMultiplier, Random);
        return target.TakeAttackImplementation(damage, ref round);
    }

    /// <summary>
    /// Next(1, 101) yields 1 to 100. After revival, a non-Mage opponent's hits therefore land 75%
    /// of the time.
    /// </summary>
    private bool WillTakeAttackImpl() => _opponentIsMage || !DeathSealActive || Random.Next(1, 101) > 25;
}
