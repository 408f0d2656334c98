/*
 * Lists the filled slots of an equipment set as RemoteItem entries tagged with their slot. The
 * plain constructor copies the items, and the Blacksmith constructor hands the blacksmith to each
 * item. The mannequin constructor compares each item with what the account wears in the same slot
 * and marks rune upgrades and stat upgrades. All three go through Worn, so empty slots never
 * appear in Items.
 */
using TorleLix.Common;
using ItemSerialized = TorleLix.Remote.Data.RemoteItem;

namespace TorleLix.Remote.Data;

public class RemoteEquipment : RemoteBaseClass
{
    public RemoteEquipment() : base(nameof(RemoteEquipment)) { }

    private static IEnumerable<(ItemEquipPos Slot, Item Item)> Worn(Equipment equipment)
    {
        foreach (var (slot, item) in equipment)
        {
            if (item != null)
            {
                yield return (slot, item);
            }
        }
    }

    public RemoteEquipment(Equipment equipment) : base(nameof(RemoteEquipment))
    {
        Items = Worn(equipment).Select(entry => new ItemSerialized(entry.Item)
        {
            EquipSlot = entry.Slot,
        }).ToList();
    }

    public RemoteEquipment(Equipment equipment, Blacksmith blacksmith) : base(nameof(RemoteEquipment))
    {
        Items = Worn(equipment).Select(entry => new ItemSerialized(entry.Item, blacksmith: blacksmith)
        {
            EquipSlot = entry.Slot,
        }).ToList();
    }

    public RemoteEquipment(Equipment mannequin, Account account) : base(nameof(RemoteEquipment))
    {
        var worn = account.Equipment;
        Items = Worn(mannequin).Select(entry =>
        {
            var (slot, item) = entry;
            var current = worn[slot];
            var outperformsFoundRune = false;
            if (item.Rune is { } rune)
            {
                var wornRune = current?.Rune;
                // The rune counts as better when the worn slot has no rune or is empty, or when
                // the rune type matches and the value is higher. A rune of a different type never
                // counts.
                outperformsFoundRune = wornRune == null || (wornRune.RuneType == rune.RuneType && rune.Value > wornRune.Value);
            }
            // A stat upgrade needs an equippable item, one the evaluator finds useful against the
            // current item under the account's settings, and a positive boost.
            var isImprovement = item.CanEqip
                && ItemEvaluator.IsUsefulFor(account, item, account.Settings, current)
                && ItemEvaluator.CheckItemBoost(account, item, ComparedType(slot, item)) > 0;
            return new ItemSerialized(item, isUpgrade: outperformsFoundRune, isStatUpgrade: isImprovement)
            {
                EquipSlot = slot,
            };
        }).ToList();
    }

    /// <summary>
    /// The shield slot is compared as ItemType.Shield, and every other slot uses the item's own
    /// Position.
    /// </summary>
    private static ItemType ComparedType(ItemEquipPos slot, Item item) => slot == ItemEquipPos.Shield ? ItemType.Shield : item.Position;

    [DataMember(false)]
    [Comment("currently equipped items")]
    public List<ItemSerialized> Items { get; set; } = new();
}
