using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// A shop's offer: the records of its items (see <see cref="Item"/>), one per shop slot.
/// </summary>
public abstract class Shop : GameElement
{
    private Item?[] offers = [];

    protected Shop(string name, Account account, List<string> data) : base(name, account, LogSource.Shop)
    {
        UpdateShopData(data);
    }

    /// <summary>
    /// Tells the shops apart in the shop commands.
    /// </summary>
    protected abstract bool IsWeaponStore { get; }

    protected Bag Bag => Account.Bag;

    public void UpdateShopData(List<string> data)
    {
        offers = Enumerable.Range(0, data.Count / Item.RecordSize)
            .Select(i => Item.parseItem(data, i * Item.RecordSize))
            .Select(item => item.Position == ItemType.None ? null : item)
            .ToArray();
    }

    public IEnumerable<(ShopPosition Position, Item? Item)> GetItems(ItemType type) =>
        offers.Select((item, i) => (new ShopPosition(i), item)).Where(o => o.item?.Position == type);

    /// <summary>
    /// Offers that the equippable can wear and that beat what it wears, best first.
    /// </summary>
    public IEnumerable<(ShopPosition Position, Item Item, double Boost)> GetBetterItems(IEquippable equippable) =>
        offers.Select((item, i) => (Position: new ShopPosition(i), Item: item))
            .Where(o => o.Item is { CanEqip: true } item && ItemEvaluator.CanEquipItem(equippable, item)
                        && ItemEvaluator.IsUsefulFor(equippable, item, Settings, equippable.Equipment[item.Position]))
            .Select(o => (o.Position, o.Item!, ItemEvaluator.CheckItemBoost(equippable, o.Item, ItemType.None, true)))
            .Where(o => o.Item3 > 0)
            .OrderByDescending(o => o.Item3)
            .ToList();

    /// <summary>
    /// Buys the offer into an empty bag slot and returns that slot, or null when none is empty or the
    /// server refuses. With inventoryUnderworldSafe only slots beyond the ones kept free are used.
    /// </summary>
    public BagPosition? Buy(ShopPosition position, bool inventoryUnderworldSafe)
    {
        var target = inventoryUnderworldSafe ? Bag.FreeSlot : Bag.RealFreeSlots.Select(a => (BagPosition?)a).FirstOrDefault();
        if (target is not { } bagPosition || offers.ElementAtOrDefault(position.RawIndex) is not { } item)
            return null;
        var response = Account.Send(new BuyShopCommand(IsWeaponStore, position, bagPosition));
        if (response.IsError)
        {
            Warn($"Could not buy {item.GetName()}: {response.ErrorString}");
            return null;
        }
        Info($"Bought {item.GetName()} for {item.SellPrice} gold");
        return bagPosition;
    }

    public void Sell(BagPosition position)
    {
        var item = Bag[position];
        var response = Account.Send(new SellCommand(position, IsWeaponStore));
        if (response.IsError)
            Warn($"Could not sell {position}: {response.ErrorString}");
        else
            Info($"Sold {item?.GetName()} ({position}) for {item?.SellPrice} gold");
    }

    public bool BuyDungeonKey() => BuySpecialItem(ItemType.Dungeonkey);

    public bool BuyEgg() => BuySpecialItem(ItemType.PetEgg);

    /// <summary>
    /// Buys the first offer of the type with gold, or saves for it when the gold is short.
    /// Offers that cost mushrooms are left.
    /// </summary>
    protected bool BuySpecialItem(ItemType type)
    {
        var (position, item) = GetItems(type).FirstOrDefault();
        if (item is null || item.MushroomPrice > 0)
            return false;
        if (!Account.CanAfford(item.SellPrice, MoneyUsage.SpecialItem))
        {
            Account.SaveMoney(MoneyUsage.SpecialItem, item.SellPrice, $"{item.GetName()}: {item.SellPrice}");
            return false;
        }
        return Bag.MakeFreeSlot() is not null && Buy(position, true) is not null;
    }
}
