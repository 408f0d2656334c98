namespace TorleLix.Common.FightContexts;

/// <summary>
/// State of one fighter during a simulated fight. <c>round</c> counts the hits of both sides.
/// </summary>
public interface IFightableContext : IAttackTakable
{
    /// <summary>Attacks the target; true when the target has lost.</summary>
    delegate bool AttackDelegate(IAttackTakable target, ref int round);

    /// <summary>True when the fighter misses its turn.</summary>
    delegate bool SkipRoundDelegate(ref int round);

    double Health { get; set; }
    int Reaction { get; }
    AttackDelegate? AttackBeforeFightImplementation { get; }
    AttackDelegate AttackImplementation { get; }
    SkipRoundDelegate? WillSkipRoundImplementation { get; }

    /// <summary>Restores the state at the start of a fight.</summary>
    void ResetState();
}
