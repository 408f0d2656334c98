using System.Text.Json.Serialization;

namespace TorleLix.Common;
/// <summary>
/// Represents an active or owned Dungeon effect with usage tracking.
/// </summary>
/// <param name="Typ">The category of the Dungeon effect.</param>
/// <param name="RemainingUses">How many uses are remaining.</param>
/// <param name="MaxUses">The total number of uses allowed.</param>
/// <param name="Strength">The power level of the effect.</param>
public sealed record DungeonEffect(DungeonEffectType Typ, uint RemainingUses, uint MaxUses, uint Strength)
{

    /// <summary>
    /// Parses a DungeonEffect from raw API components.
    /// </summary>
    public static DungeonEffect? Parse(long typ, long remaining, long maxUses, long strength)
    {
        // A type of zero or below means the slot holds no effect, so null is returned instead of
        // an effect with a default type.
        if (typ <= 0) return null;
        // Clamping keeps negative counts at 0 and stops large values wrapping when cast to uint.
        return new(
            typ.FromInt<DungeonEffectType>(),
            (uint)Math.Clamp(remaining, 0, uint.MaxValue),
            (uint)Math.Clamp(maxUses, 0, uint.MaxValue),
            (uint)Math.Clamp(strength, 0, uint.MaxValue)
        );
    }
}
