/*
 * Tracks the item in each equip slot using an EnumMap keyed by ItemEquipPos, readable by slot, by
 * item type or as a sequence. Update either parses ten items from a flat string list or takes
 * already parsed items. It writes only the slots whose content changed and passes each changed
 * slot name to an optional callback. Rune totals and enchantment checks scan every slot, and an
 * extension maps a class type to its companion inventory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class Equipment : IEnumerable<(ItemEquipPos Pos, Item? Item)>
{
    public Item? this[ItemEquipPos key]
    {
        get => items[key];
        set => items[key] = value;
    }

    public Item? this[ItemType key]
    {
        get
        {
            // Item types without an equip position give null instead of throwing.
            if (key.EquipPosition() is not { } pos)
            {
                return null;
            }
            return items[pos];
        }
    }

    public Item?[] Values => items.Values;

    public Item[] Items => items.Values.OfType<Item>().ToArray();

    private readonly EnumMap<ItemEquipPos, Item?> items = new();

    public IEnumerator<(ItemEquipPos Pos, Item? Item)> GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Update(List<string> list, Action<string>? changeNotify = null)
    {
        // Each item takes 19 consecutive entries, so item i starts at i * 19; for example, item 3
        // starts at index 57.
        var equipment = Enumerable.Range(0, 10).Select(i => Item.parseItem(list, i * 19)).ToArray();
        Update(equipment, changeNotify);
    }

    public void Update(Item?[] equipment, Action<string>? changeNotify = null)
    {
        // if new gear is longer than expected => ignore unknown
        foreach (var (pos, item) in Enum.GetValues<ItemEquipPos>().Zip(equipment).Take(10))
        {
            // Because this returns instead of continuing, no position after Potion in the enum
            // order is ever updated here.
            if (pos == ItemEquipPos.Potion)
            {
                // special case, external
                // we might get a 11 len arr here
                return;
            }
            // A missing item or one with no position empties the slot; a notification is sent only
            // if the slot held something.
            if (item?.Position is null or ItemType.None)
            {
                if (items[pos] != null)
                {
                    items[pos] = null;
                    changeNotify?.Invoke($"{pos}");
                }
                continue;
            }
            // Replacement and notification happen only when Item.Equals with the flag set reports
            // a difference, so resending the same gear produces no callbacks.
            if (!item.Equals(items[pos], true))
            {
                items[pos] = item;
                changeNotify?.Invoke($"{pos}");
            }
        }
    }

    /// <summary>
    /// The new Equipment refers to the same Item instances.
    /// </summary>
    public Equipment Clone()
    {
        var res = new Equipment();
        foreach (var (pos, item) in this)
        {
            res.items[pos] = item;
        }
        return res;
    }

    public int TotalRuneBonus(RuneType typ, bool applyLimit = true)
    {
        // The three elemental resistances also count TotalResistence runes: a fire rune of 20 plus
        // a total resistance rune of 15 gives 35 before the cap at typ.MaxValue().
        var runeTypes = typ is RuneType.FireResistance or RuneType.LightningResistance
            or RuneType.ColdResistence
            ? new[] { RuneType.TotalResistence, typ }
            : new[] { typ };

        var total = Values.Select(a => a?.Rune)
            .OfType<Rune>()
            .Where(a => runeTypes.Contains(a.RuneType))
            .Sum(a => a.Value);
        if (applyLimit)
        {
            return Math.Min(total, typ.MaxValue());
        }
        return total;
    }

    public bool HasEnchantment(Enchantment enchantment)
    {
        return Values.Any(i => i?.Enchantment == enchantment);
    }
}

public static class EquipmentInventoryExtensions
{
    public static EquipmentInventory ToEquipmentInventory(this ClassType classType)
    {
        // Classes other than the three listed map to 100 plus their numeric value, for example
        // class 4 gives inventory 104.
        return classType switch
        {
            ClassType.Warrior => EquipmentInventory.WarriorCompanion,
            ClassType.Mage => EquipmentInventory.MageCompanion,
            ClassType.Scout => EquipmentInventory.ScoutCompanion,
            _ => (EquipmentInventory)100 + (int)classType
        };
    }
}
