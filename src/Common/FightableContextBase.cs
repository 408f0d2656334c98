using TorleLix.Common.FightContexts;

namespace TorleLix.Common;

/// <summary>
/// Plain fighter: one hit per turn, every hit lands. FightableContextFactory fills the values;
/// classes with rules of their own derive from it.
/// </summary>
public class FightableContextBase : IFightableContext
{
    public FightableContextBase()
    {
        AttackImplementation = Attack;
        TakeAttackImplementation = TakeAttack;
        WillTakeAttackImplementation = () => true;
    }

    public IFightableContext.AttackDelegate? AttackBeforeFightImplementation { get; set; }
    public IFightableContext.AttackDelegate AttackImplementation { get; set; }
    public IFightableContext.SkipRoundDelegate? WillSkipRoundImplementation { get; set; }
    public IAttackTakable.TakeAttackDelegate TakeAttackImplementation { get; set; }
    public Func<bool> WillTakeAttackImplementation { get; set; }

    public double Health { get; set; }
    public double MaxHealth { get; set; }
    public int Reaction { get; set; }
    public double MinimumDamage { get; set; }
    public double MaximumDamage { get; set; }
    public double CritChance { get; set; }
    public double CritMultiplier { get; set; }
    public Random Random { get; set; } = new();

    public virtual void ResetState() => Health = MaxHealth;

    /// <summary>
    /// A damage roll between min and max, raised by a sixth per round (rage) and multiplied by
    /// critMultiplier on a crit. Example: 100–100 in round 3 gives 150, or 300 as a 2.0 crit.
    /// </summary>
    protected double CalculateNormalHitDamage(double min, double max, int round, double critChance,
        double critMultiplier, Random random)
    {
        var damage = Math.Truncate((min + random.NextDouble() * (max - min)) * (6 + round) / 6);
        return random.NextDouble() < critChance ? Math.Truncate(damage * critMultiplier) : damage;
    }

    private bool Attack(IAttackTakable target, ref int round)
    {
        round++;
        return target.WillTakeAttackImplementation() &&
               target.TakeAttackImplementation(
                   CalculateNormalHitDamage(MinimumDamage, MaximumDamage, round, CritChance, CritMultiplier, Random),
                   ref round);
    }

    private bool TakeAttack(double damage, ref int round)
    {
        Health -= damage;
        return Health <= 0;
    }
}
