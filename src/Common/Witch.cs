namespace TorleLix.Common;

/// <summary>
/// The witch of a server: she collects items of one kind and enchants worn items. Her state is the
/// list of the witchshop key, laid out by the Data* indices: the wanted item type, items collected,
/// items required, the unlocked enchantments (flags) and the price of an enchantment in copper.
/// </summary>
public sealed class Witch
{
    public const int MinLevel = 66;
    public const int DataWantedType = 0, DataCollected = 1, DataRequired = 2, DataUnlocked = 3, DataEnchantPrice = 4;

    /// <summary>
    /// The enchantment each slot takes.
    /// </summary>
    public static readonly IReadOnlyDictionary<ItemEquipPos, Enchantment> SlotEnchantments = new Dictionary<ItemEquipPos, Enchantment>
    {
        [ItemEquipPos.Weapon] = Enchantment.SwordOfVengeance,
        [ItemEquipPos.Hand] = Enchantment.ShadowOfTheCowboy,
        [ItemEquipPos.Belt] = Enchantment.ThirstyWanderer,
    };

    public ItemType WantedType { get; private set; }
    public long Collected { get; private set; }
    public long Required { get; private set; }
    public Enchantment Unlocked { get; private set; }
    public double EnchantPrice { get; private set; }

    public bool AllRolesUnlocked => SlotEnchantments.Values.All(e => Unlocked.HasFlag(e));

    public static bool IsWitchAvailable(int level) => level >= MinLevel;

    /// <summary>
    /// Asks the server for the witch's state; the witchshop key of the answer updates it.
    /// </summary>
    public static void Update(Account account) => account.Send(new WitchCommand());

    public void UpdateFromWitchshop(long[] data, Account account)
    {
        if (data.Length <= DataEnchantPrice)
            return;
        WantedType = (ItemType)data[DataWantedType];
        Collected = data[DataCollected];
        Required = data[DataRequired];
        Unlocked = (Enchantment)data[DataUnlocked];
        EnchantPrice = data[DataEnchantPrice] / 100.0;
    }

    /// <summary>
    /// She takes items of the wanted kind; during the witches' dance any equipment.
    /// </summary>
    public bool CanUseItem(Item item, EventEffect effects) =>
        item.Position != ItemType.None
        && (item.Position == WantedType || (effects.HasFlag(EventEffect.WitchesDance) && item.CanEqip));

    /// <summary>
    /// Drops the items into the cauldron; true if at least one was taken.
    /// </summary>
    public static bool DropItem(Account account, BagPosition[] positions)
    {
        var dropped = false;
        foreach (var position in positions)
        {
            var response = account.Send(new WitchDropCommand(position));
            if (response.IsError)
                account.Log.Warn($"The witch did not take {position}: {response.ErrorString}", LogSource.Shop);
            else
                dropped = true;
        }
        return dropped;
    }

    /// <summary>
    /// Enchants the worn items of the account, then of its companions, with every unlocked
    /// enchantment they lack; saves for the next one when the gold is short.
    /// </summary>
    public void EnchantAll(Account account)
    {
        var wearers = new List<(EquipmentInventory Inventory, Equipment Equipment)> { (EquipmentInventory.Player, account.Equipment) };
        wearers.AddRange((account.Companions?.Values ?? []).Select(c => (c.Class.ToEquipmentInventory(), c.Equipment)));
        foreach (var (inventory, equipment) in wearers)
        {
            foreach (var (slot, enchantment) in SlotEnchantments)
            {
                if (!Unlocked.HasFlag(enchantment) || equipment[slot] is not { } item || item.Enchantment.HasFlag(enchantment))
                    continue;
                if (!account.CanAfford(EnchantPrice, MoneyUsage.EnchantItem))
                {
                    account.SaveMoney(MoneyUsage.EnchantItem, EnchantPrice, $"{enchantment.ToLocalizedString()}: {EnchantPrice}");
                    return;
                }
                var response = account.Send(new WitchEnchantCommand(inventory, slot));
                if (response.IsError)
                    account.Log.Warn($"Could not enchant {slot}: {response.ErrorString}", LogSource.Shop);
                else
                    account.Log.Info($"Enchanted {slot} with {enchantment.ToLocalizedString()}", LogSource.Shop);
            }
        }
    }
}
