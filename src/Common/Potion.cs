namespace TorleLix.Common;

/// <summary>
/// A potion, worn or in the bag. Its code (the record's model, or the potion field of the potion
/// lists) is 10 × <see cref="PotionType"/> + <see cref="PotionSize"/>; 0 is no potion.
/// </summary>
public class Potion : Item
{
    public Potion(PotionType type, PotionSize size, DateTime expires)
    {
        Position = ItemType.Potion;
        PotionType = type;
        PotionSize = size;
        Expires = expires;
    }

    public Potion(long[] data) : base(data)
    {
        PotionType = GetPotionType(OrigModel.ToString());
        PotionSize = GetPotionSize(OrigModel.ToString());
    }

    public PotionType PotionType { get; }
    public PotionSize PotionSize { get; }
    public DateTime Expires { get; }

    public static PotionType GetPotionType(string raw)
    {
        var type = (PotionType)(raw.ConvertToInt64(0) / 10);
        return Enum.IsDefined(type) ? type : PotionType.None;
    }

    public static PotionSize GetPotionSize(string raw)
    {
        var size = (PotionSize)(raw.ConvertToInt64(0) % 10);
        return Enum.IsDefined(size) ? size : PotionSize.None;
    }

    /// <summary>
    /// Worth drinking: a type that helps the account's class, and no running potion of that type
    /// at least as large.
    /// </summary>
    public bool IsUsefulFor(Account account)
    {
        var helps = PotionType is PotionType.Constitution or PotionType.Luck or PotionType.Eternal_Life
                    || (account.Class != ClassType.All && PotionType == account.Class.Config.MainAttribute.GetPotionType());
        return helps && !account.Potions.Any(p => p is not null && p.PotionType == PotionType && p.PotionSize >= PotionSize
                                                  && (p.Expires.Ticks == 0 || p.Expires > DateTime.Now));
    }

    public override bool Equals(object? obj) => obj is Potion p && p.PotionType == PotionType
                                                && p.PotionSize == PotionSize && p.Expires == Expires;

    public override int GetHashCode() => HashCode.Combine(PotionType, PotionSize, Expires);

    public override string ToString() => $"{PotionType.ToLocalizedString()} ({PotionSize})";
}
