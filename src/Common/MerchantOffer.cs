using System.Text.Json.Serialization;

namespace TorleLix.Common;
/// <summary>
/// Represents an upgrade offering from the Dungeon merchant.
/// </summary>
/// <param name="Typ">The Dungeon effect category.</param>
/// <param name="MaxUses">Maximum usage count for the new effect.</param>
/// <param name="Strength">Base potency of the new effect.</param>
/// <param name="Keys">Cost in Dungeon keys.</param>
public sealed record MerchantOffer(DungeonEffectType Typ, uint MaxUses, uint Strength, uint Keys)
{
    /// <summary>
    /// Parses a MerchantOffer from the API component array. Returns null if the offer is empty or invalid.
    /// </summary>
    public static MerchantOffer? Parse(long[] data)
    {
        // Fewer than three entries or all zeros means no offer is present, so null is returned.
        if (data.Length < 3 || data.All(v => v == 0)) return null;

        // The second entry packs two numbers as uses times 10000 plus strength, so 30250 gives
        // MaxUses 3 and Strength 250.
        var effData = data[1];
        var cost = data.Length > 2 ? data[2] : uint.MaxValue;

        return new(
            data[0].FromInt<DungeonEffectType>(),
            (uint)Math.Clamp(effData / 10000, 0, uint.MaxValue),
            (uint)Math.Clamp(effData % 10000, 0, uint.MaxValue),
            (uint)Math.Clamp(cost, 0, uint.MaxValue)
        );
    }
}
