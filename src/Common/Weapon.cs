/*
 * Adds a damage range to an item. The raw-data constructor reads minimum and maximum damage from
 * positions 5 and 6 of the item array and forces armor to zero, while the second constructor sets
 * only the damage range. ToString formats the slot position, average damage, the five attributes
 * and the sell price, and adds gem details when a socketed gem of known type is present.
 */
using TorleLix.Properties;

namespace TorleLix.Common
{
    public class Weapon : Item
    {
        public Weapon(long[] data) : base(data)
        {
            MinDmg = (int)data[5];
            MaxDmg = (int)data[6];
            Armor = 0;
        }

        public Weapon(int minDmg, int maxDmg)
        {
            MinDmg = minDmg;
            MaxDmg = maxDmg;
        }

        public int MinDmg { get; set; }
        public int MaxDmg { get; set; }
        /// <summary>
        /// Integer division happens before the conversion to double: 10 and 15 give 10 + 5/2 = 12,
        /// not 12.5.
        /// </summary>
        public double AverageDmg => MinDmg + ((MaxDmg - MinDmg) / 2);

        public override string ToString()
        {
            if (HasSocket && Gem != null && Gem.GemType != GemType.Unknown)
            {
                return string.Format("{7}, {0}/{1}/{2}/{3}/{4}/{5} ({6}) {8} +{9} {10}",
                    (MinDmg + MaxDmg) / 2, Strength, Dexterity, Intelligence, Constitution, Luck, SellPrice,
                    Position.ToLocalizedString(), Resources.WithGem, Gem.Value, Gem.GemType.ToLocalizedString());
            }

            return string.Format("{7}, {0}/{1}/{2}/{3}/{4}/{5} ({6})",
                (MinDmg + MaxDmg) / 2, Strength, Dexterity, Intelligence, Constitution, Luck, SellPrice,
                Position.ToLocalizedString());
        }
    }
}
