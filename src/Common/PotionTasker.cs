namespace TorleLix.Common;

/// <summary>
/// Drinks the bag's potions that help the account.
/// </summary>
public sealed class PotionTasker(Account acc) : Tasker(acc, LogSource.Equipment)
{
    /// <summary>
    /// With sellUnused (and selling allowed) the bottles of no use are sold afterwards.
    /// </summary>
    public void DoUsePotions(bool sellUnused = true)
    {
        foreach (var (position, potion) in Account.Bag.GetItems<Potion>(p => p.IsUsefulFor(Account)).ToList())
        {
            var response = Account.Bag.Equip(position);
            if (response.IsError)
                Warn($"Could not drink {potion}: {response.ErrorString}");
            else
                Info($"Drank {potion}");
        }
        if (sellUnused && Settings.SellItems)
            Account.Bag.Sell(SellStrategy.UnusedBottle);
    }
}
