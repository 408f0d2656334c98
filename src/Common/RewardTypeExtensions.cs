/*
 * Maps raw numeric reward codes from data to RewardType values with a single switch expression,
 * used by Reward when it is constructed.
 */
using TorleLix.Common;

namespace TorleLix.Common
{
    public static class RewardTypeExtensions
    {
        /// <summary>
        /// Codes 11 to 15 all give Fruit, and 20 to 22 give Gem. Codes 34, 35 and 37 give
        /// Equipment, while 36 gives EpicEquipment. Every code from 1 to 37 has an arm, and zero,
        /// negatives and anything above 37 give Unknown. No two arms overlap, so the order of the
        /// arms does not change the result.
        /// </summary>
        public static RewardType ParseReward(this long val) =>
            val switch
            {
                1 => RewardType.HellevatorPoints,
                2 => RewardType.HellevatorCards,
                3 => RewardType.Mushrooms,
                4 => RewardType.Gold,
                5 => RewardType.LuckyCoins,
                6 => RewardType.Wood,
                7 => RewardType.Stone,
                8 => RewardType.Arcane,
                9 => RewardType.Metal,
                10 => RewardType.Souls,
                >= 11 and <= 15 => RewardType.Fruit,
                16 => RewardType.LegendaryGem,
                17 => RewardType.GoldFidget,
                18 => RewardType.SilverFidget,
                19 => RewardType.BronzeFidget,
                23 => RewardType.FruitBasket,
                24 => RewardType.XP,
                25 => RewardType.Egg,
                26 => RewardType.QuicksandGlass,
                27 => RewardType.Honor,
                28 => RewardType.Beer,
                29 => RewardType.Frame,
                30 => RewardType.MountCow,
                31 => RewardType.MountHorse,
                32 => RewardType.MountRaptor,
                33 => RewardType.MountDragon,
                34 => RewardType.Equipment,
                35 => RewardType.Equipment,
                36 => RewardType.EpicEquipment,
                37 => RewardType.Equipment,
                20 or 21 or 22 => RewardType.Gem,
                _ => RewardType.Unknown,
            };
    }
}
