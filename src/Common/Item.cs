using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// An item as the server sends it: a record of <see cref="RecordSize"/> numbers, laid out by the
/// Rec* indices below. Field 2 holds the Flag* bits plus 256 × the blacksmith upgrade count; field 15
/// is 0 (no socket), 1 (empty socket) or the id of the socketed gem, whose value is in field 16.
/// Prices are in copper (gold × 100).
/// </summary>
public class Item : IItem
{
    public const int RecordSize = 19;
    public const int RecType = 0, RecClass = 1, RecFlags = 2, RecModel = 3, RecColor = 4, RecArmorOrMinDamage = 5,
        RecMaxDamage = 6, RecStrength = 7, RecDexterity = 8, RecIntelligence = 9, RecConstitution = 10, RecLuck = 11,
        RecSellPrice = 12, RecMushroomPrice = 13, RecEnchantment = 14, RecSocket = 15, RecGemValue = 16,
        RecRuneType = 17, RecRuneValue = 18;
    public const int FlagStinks = 1, FlagWashed = 2, FlagEpic = 4, FlagLegendary = 8, UpgradeCountFactor = 256;
    public const int MaxUpgrades = 20;

    private long[] raw = new long[RecordSize];

    public Item()
    {
    }

    public Item(long[] data)
    {
        raw = data;
        Position = Enum.IsDefined((ItemType)data[RecType]) ? (ItemType)data[RecType] : ItemType.None;
        Class = (ClassType)data[RecClass];
        OrigModel = (int)data[RecModel];
        Color = (int)data[RecColor];
        Armor = (int)data[RecArmorOrMinDamage];
        foreach (var skill in Enum.GetValues<Skilltype>())
            Attributes[skill] = (int)data[RecStrength + (int)skill - 1];
        rawSellPrice = data[RecSellPrice];
        MushroomPrice = (int)data[RecMushroomPrice];
        Enchantment = (Enchantment)data[RecEnchantment];
        HasSocket = data[RecSocket] > 0;
        if (data[RecSocket] > 1)
        {
            var gemId = (int)data[RecSocket];
            Gem = new Gem(Gem.IDtoGemType(gemId), gemId, (int)data[RecGemValue]);
        }
        if (data[RecRuneType] > 0)
            Rune = new Rune((RuneType)data[RecRuneType], (int)data[RecRuneValue]);
        if (CanEqip)
        {
            ScrapbookIdent = new ScrapbookIdent((int)Position, OrigModel, Color, (int)Class);
            Identifier = ScrapbookIdent.ToString();
        }
    }

    public ItemType Position { get; protected set; }
    public ClassType Class { get; protected set; }
    public string? Name => GetName();
    public string? Identifier { get; protected set; }
    public int OrigModel { get; protected set; }
    public int Color { get; protected set; }
    public ScrapbookIdent? ScrapbookIdent { get; protected set; }

    /// <summary>
    /// True for the ten wearable kinds.
    /// </summary>
    public bool CanEqip => Position.EquipPosition() != null;

    public bool Stinks => (raw[RecFlags] & FlagStinks) != 0;
    public bool IsWashed => (raw[RecFlags] & FlagWashed) != 0;
    public bool isEpic => (raw[RecFlags] & (FlagEpic | FlagLegendary)) != 0;
    public bool isLegendary => (raw[RecFlags] & FlagLegendary) != 0;
    public int UpgradeCount => (int)(raw[RecFlags] / UpgradeCountFactor);

    public bool HasSocket { get; protected set; }
    public Gem? Gem { get; protected set; }
    public Enchantment Enchantment { get; set; }
    public Rune? Rune { get; protected set; }
    public int Armor { get; set; }

    public EnumMap<Skilltype, int> Attributes { get; private set; } = new();
    public int Strength => Attributes[Skilltype.Strength];
    public int Dexterity => Attributes[Skilltype.Dexterity];
    public int Intelligence => Attributes[Skilltype.Intelligence];
    public int Constitution => Attributes[Skilltype.Endurance];
    public int Luck => Attributes[Skilltype.Luck];

    public long rawSellPrice { get; protected set; }
    public double SellPrice => rawSellPrice / 100.0;
    public int MushroomPrice { get; protected set; }

    /// <summary>
    /// The gold the item brings when sold.
    /// </summary>
    public double getCurrentMaxProfit(Account account) => SellPrice;

    /// <summary>
    /// Metal and arcane for the next blacksmith upgrade; null when the item cannot be upgraded
    /// (no equipment, or <see cref="MaxUpgrades"/> reached). Grows with the upgrade count and the
    /// item's best attribute.
    /// </summary>
    public BlacksmithPayment? UpgradeCosts()
    {
        if (!CanEqip || UpgradeCount >= MaxUpgrades)
            return null;
        var basis = Math.Max(1, Attributes.Values.Max()) * (UpgradeCount + 1L);
        return new BlacksmithPayment(basis, isEpic ? basis / 10 : 0);
    }

    /// <summary>
    /// The price of a gem socket; null when the item has one or is no equipment.
    /// </summary>
    public BlacksmithPayment? SocketCosts() =>
        !CanEqip || HasSocket ? null : new BlacksmithPayment(Math.Max(1, Attributes.Values.Sum()), isEpic ? 25 : 5);

    /// <summary>
    /// What dismantling the item gives at the blacksmith.
    /// </summary>
    public BlacksmithPayment DismantleReward() => CanEqip
        ? new BlacksmithPayment(Attributes.Values.Sum() / 2 + 1, isEpic ? Attributes.Values.Sum() / 20 + 1 : 0)
        : new BlacksmithPayment(0, 0);

    public virtual string GetName() => Position.ToLocalizedString();

    public override string ToString() => string.Format("{0}, {1}/{2}/{3}/{4}/{5} ({6})", GetName(), Strength, Dexterity,
        Intelligence, Constitution, Luck, SellPrice);

    public string ToShortString() => $"{Position} {Strength}/{Dexterity}/{Intelligence}/{Constitution}/{Luck}";

    /// <summary>
    /// With exact, every field of the record must match; otherwise the same kind and model is enough.
    /// </summary>
    public bool Equals(Item? other, bool exact) => other is not null && GetType() == other.GetType()
        && (exact ? raw.SequenceEqual(other.raw) : Position == other.Position && OrigModel == other.OrigModel && Class == other.Class);

    public override bool Equals(object? obj) => obj is Item item && Equals(item, true);

    public override int GetHashCode() => raw.Aggregate(17L, (h, v) => h * 31 + v).GetHashCode();

    public void changeGem(Gem pGem) => Gem = pGem;

    public Gem getGem() => Gem!;

    public IItem Clone(bool toZero = false)
    {
        var clone = (Item)MemberwiseClone();
        clone.Attributes = toZero ? new EnumMap<Skilltype, int>() : Attributes.Clone();
        return clone;
    }

    public static Item parseItem(List<string> data, int offset) => parseItem(data, offset, (Item?)null)!;

    public static Item parseItem(List<string> data, int offset, Server server) => parseItem(data, offset);

    /// <summary>
    /// Reads the record at offset and builds the subclass that its type code names; a missing or
    /// empty record gives an item of type None, or template when one is given.
    /// </summary>
    public static Item? parseItem(List<string> data, int offset, Item? template)
    {
        if (offset < 0 || offset + RecordSize > data.Count)
            return template ?? new Item();
        var values = data.Skip(offset).Take(RecordSize).Select(v => v.ConvertToInt64(0)).ToArray();
        return (ItemType)values[RecType] switch
        {
            ItemType.Weapon => new Weapon(values),
            ItemType.Shield => new Shield(values),
            ItemType.Potion => new Potion(values),
            ItemType.Gem => new Gem(values),
            ItemType.Resource => new ResourceItem(values),
            ItemType.QuickSandGlass or ItemType.Gral => new QuickSandGlassOrGral(values),
            ItemType.PetEgg or ItemType.PetItem => new PetItem(values),
            _ => new Item(values)
        };
    }
}
