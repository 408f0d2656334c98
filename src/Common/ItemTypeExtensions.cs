/*
 * Maps item types to equipment slots, so callers can tell which types may occupy a slot.
 */
namespace TorleLix.Common;

public static class ItemTypeExtensions
{
    public static ItemEquipPos? EquipPosition(this ItemType position)
    {
        // Types not listed, such as None and Potion, give null, which callers treat as "no slot"
        // and skip.
        return position switch
        {
            ItemType.Helmet   => ItemEquipPos.Helmet,
            ItemType.Torso    => ItemEquipPos.Torso,
            ItemType.Hand     => ItemEquipPos.Hand,
            ItemType.Shoes    => ItemEquipPos.Shoes,
            ItemType.Amulet   => ItemEquipPos.Amulet,
            ItemType.Belt     => ItemEquipPos.Belt,
            ItemType.Ring     => ItemEquipPos.Ring,
            ItemType.Talisman => ItemEquipPos.Talisman,
            ItemType.Weapon   => ItemEquipPos.Weapon,
            ItemType.Shield   => ItemEquipPos.Shield,
            _                 => null
        };
    }
}
