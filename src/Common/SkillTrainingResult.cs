/*
 * Holds points bought per skill, gold spent and any failure; Total sums them.
 */
namespace TorleLix.Common;

public sealed record SkillTrainingResult(IReadOnlyDictionary<Skilltype, int> Bought, double GoldSpent, Response? Failed = null)
{
    public int Total => Bought.Values.Sum();
}
