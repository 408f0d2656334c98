namespace TorleLix.Common;

/// <summary>
/// The shop of the charm dealer (response key storeitemsfidget).
/// </summary>
public sealed class CharmStore(Account account, List<string> data) : Shop("CharmStore", account, data)
{
    protected override bool IsWeaponStore => false;

    public bool BuyGlass() => BuySpecialItem(ItemType.QuickSandGlass);

    /// <summary>
    /// Buys the scrapbook while the account has none.
    /// </summary>
    public bool BuyScrapbook() => Account.Album is not { Exists: true } && BuySpecialItem(ItemType.SpecialItem);

    public override string ToString() => "Charm store";
}
