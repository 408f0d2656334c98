/*
 * Unknown comes first with value 0, so an unset reward reads as Unknown.
 */
namespace TorleLix.Common;

/// <summary>Kinds of reward; <see cref="RewardTypeExtensions.ParseReward"/> maps the server codes.</summary>
public enum RewardType
{
    Unknown,
    HellevatorPoints,
    HellevatorCards,
    Mushrooms,
    Gold,
    LuckyCoins,
    Wood,
    Stone,
    Arcane,
    Metal,
    Souls,
    Fruit,
    LegendaryGem,
    GoldFidget,
    SilverFidget,
    BronzeFidget,
    Gem,
    FruitBasket,
    XP,
    Egg,
    QuicksandGlass,
    Honor,
    Beer,
    /// <summary>
    /// The four mount rewards name the kind of mount itself.
    /// </summary>
    Frame,
    MountCow,
    MountHorse,
    MountRaptor,
    MountDragon,
    /// <summary>
    /// Ordinary and epic item rewards are kept apart.
    /// </summary>
    Equipment,
    EpicEquipment
}
