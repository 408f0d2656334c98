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
            var next = new[] { main, Skilltype.Endurance }.MinBy(t => account.AttributePrices[t]);
            var price = account.AttributePrices[next];
            if (price <= 0 || spent + price > maxGold || price > account.Gold)
                break;
            var response = account.Send(new SkillCommand(next, account.BaseAttributes[next] + 1));
            if (response.IsError)
                return new(bought, spent, response);
            bought[next] = bought.GetValueOrDefault(next) + 1;
            spent += price;
        }
        if (log && bought.Count > 0)
            account.Log.Info($"Attributes bought: {string.Join(", ", bought.Select(b => $"{b.Key} +{b.Value}"))} ({spent.Pretty()} gold)", LogSource.Account);
        return new(bought, spent);
    }
}
