namespace TorleLix.Common.FightContexts;

/// <summary>
/// Builds the fight context of one fighter against one opponent. Classes with a context of their
/// own get it; every other class fights with the plain FightableContextBase.
/// </summary>
public class FightableContextFactory(DamageProvider damageProvider, CritChanceProvider critChanceProvider,
    Random random)
{
    /// <summary>
    /// With reduceGladiator, the crit multiplier keeps only the gladiator levels above the
    /// opponent's (0.11 each). Example: 15 against 10 keeps 5, so 3.65 becomes 3.10.
    /// </summary>
    public IFightableContext Create(IFightable main, IFightable opponent, bool reduceGladiator)
    {
        var context = main.Class == ClassType.BloodWeaver
            ? new BloodWeaverFightContext(opponent.Class)
            : new FightableContextBase();

        (context.MinimumDamage, context.MaximumDamage) = damageProvider.CalculateDamage(main, opponent);
        context.CritChance = critChanceProvider.CalculateCritChance(main, opponent);
        context.CritMultiplier = main.CritMultiplier -
                                 (reduceGladiator ? Math.Min(main.Gladiator, opponent.Gladiator) * 0.11 : 0);
        context.MaxHealth = context.Health = main.Health;
        context.Reaction = main.Reaction;
        context.Random = random;
        return context;
    }
}
