using System.Text.Json.Serialization;

namespace TorleLix.Common;
/// <summary>
/// Represents the currently active Gem of Fate event state.
/// </summary>
/// <param name="Typ">The Gem color or mode type.</param>
/// <param name="Advantage">The positive bonus effect granted.</param>
/// <param name="AdvantagePwr">Magnitude of the positive bonus.</param>
/// <param name="Disadvantage">The negative effect imposed.</param>
/// <param name="DisadvantagePwr">Magnitude of the negative penalty.</param>
/// <param name="DisadvantageEffect">Secondary special disadvantage effect if active.</param>
public sealed record GemOfFate(
    GemOfFateType Typ,
    GemOfFateEffect? Advantage,
    long AdvantagePwr,
    GemOfFateEffect? Disadvantage,
    long DisadvantagePwr,
    GemOfFateSpecialDisadvantage? DisadvantageEffect)
{

    /// <summary>
    /// Parses the Gem of Fate event data from the API component array. Returns null if the component is missing or empty.
    /// </summary>
    public static GemOfFate? Parse(long[] data)
    {
        // All six slots are read below, so shorter arrays are rejected; an all-zero array means no
        // event is active.
        if (data.Length < 6 || data.All(v => v == 0)) return null;
        return new(
            data[0].FromInt<GemOfFateType>(),
            ParseEffect(data[1]),
            data.Length > 2 ? data[2] : 0,
            ParseEffect(data[3]),
            data.Length > 4 ? data[4] : 0,
            ParseSpecial(data[5])
        );
    }

    /// <summary>
    /// Zero, negative or undeclared codes yield null, so callers never see an enum value outside
    /// the declared members.
    /// </summary>
    private static GemOfFateEffect? ParseEffect(long v) =>
        v > 0 && Enum.IsDefined(typeof(GemOfFateEffect), (GemOfFateEffect)(int)v) ? (GemOfFateEffect)(int)v : null;

    /// <summary>
    /// Same rule as ParseEffect: only positive, declared special disadvantages are kept.
    /// </summary>
    private static GemOfFateSpecialDisadvantage? ParseSpecial(long v) =>
        v > 0 && Enum.IsDefined(typeof(GemOfFateSpecialDisadvantage), (GemOfFateSpecialDisadvantage)(int)v) ? (GemOfFateSpecialDisadvantage)(int)v : null;
}
