namespace TorleLix.Common;

/// <summary>
/// The side of a fight context that receives hits.
/// </summary>
public interface IAttackTakable
{
    /// <summary>Takes a hit; true when the receiver has lost.</summary>
    delegate bool TakeAttackDelegate(double damage, ref int round);

    TakeAttackDelegate TakeAttackImplementation { get; }

    /// <summary>False when the receiver avoids the coming hit.</summary>
    Func<bool> WillTakeAttackImplementation { get; }
}
