namespace TorleLix.Common;

/// <summary>
/// Item kind; the value is the type code in field 0 of an item record (see <see cref="Item"/>).
/// The ten wearable kinds are 1-10.
/// </summary>
public enum ItemType
{
    None = 0,
    Weapon = 1,
    Shield = 2,
    Torso = 3,
    Shoes = 4,
    Hand = 5,
    Helmet = 6,
    Belt = 7,
    Amulet = 8,
    Ring = 9,
    Talisman = 10,
    Potion = 12,
    Resource = 13,
    Gem = 15,
    QuickSandGlass = 16,
    Gral = 17,
    HeartOfDarkness = 18,
    WheelOfFortuneV2 = 19,
    ToiletKey = 20,
    PetEgg = 21,
    PetItem = 22,
    Dungeonkey = 23,
    Mannequin = 24,
    EpicItemBag = 25,
    SpecialItem = 26
}
