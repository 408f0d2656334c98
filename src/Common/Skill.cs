/*
 * Holds one skill's type, base, bonus and pet bonus values, its next-level price and two
 * calculated bonuses, all as mutable properties.
 */
using System;

namespace TorleLix.Common
{
    public class Skill
    {
        public Skilltype Type { get; set; }
        public long BaseValue { get; set; }
        public long BonusValue { get; set; }
        public int PetBonusValue { get; set; }
        public double PriceForNextLevel { get; set; }
        public double calcedBonus { get; set; }
        public double calcedPetBonus { get; set; }
    }
}
