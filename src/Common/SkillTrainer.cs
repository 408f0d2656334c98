namespace TorleLix.Common;

/// <summary>
/// Buys attribute points with gold: each step takes the cheaper of the class's main attribute
/// and Endurance, until the gold budget, the point limit or the account's gold runs out.
/// </summary>
public sealed class SkillTrainer(Account account)
{
    public SkillTrainingResult Skill(double maxGold, int maxPoints, bool log)
    {
        var bought = new Dictionary<Skilltype, int>();
        var spent = 0.0;
        var main = ClassConfigurationProvider.Config[account.Class].MainAttribute;
        for (var points = 0; points < maxPoints; points++)
        {
            var skills = account.Skills.getSkillList();
            var next = new[] { main, Skilltype.Endurance }.Select(t => skills[t]).MinBy(s => s.PriceForNextLevel)!;
            if (next.PriceForNextLevel <= 0 || spent + next.PriceForNextLevel > maxGold || next.PriceForNextLevel > account.Gold)
                break;
            var response = account.Send(new SkillCommand(next.Type, next.BaseValue + 1));
            if (response.IsError)
                return new(bought, spent, response);
            bought[next.Type] = bought.GetValueOrDefault(next.Type) + 1;
            spent += next.PriceForNextLevel;
        }
        if (log && bought.Count > 0)
            account.Log.Info($"Attributes bought: {string.Join(", ", bought.Select(b => $"{b.Key} +{b.Value}"))} ({spent.Pretty()} gold)", LogSource.Account);
        return new(bought, spent);
    }
}
