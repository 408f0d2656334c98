namespace TorleLix.Common;

/// <summary>
/// Equipment slots, valued 1-10 in the order of the server's equipment records; Potion follows.
/// </summary>
public enum ItemEquipPos
{
    Helmet = 1,
    Torso = 2,
    Hand = 3,
    Belt = 4,
    Shoes = 5,
    Amulet = 6,
    Ring = 7,
    Talisman = 8,
    Weapon = 9,
    Shield = 10,
    Potion = 11
}
