/*
 * Keeps a character's five skills in a dictionary keyed by Skilltype; the dictionary is built once
 * in a constructor and then changed in place. Values arrive as SkillJar records of base, bonus and
 * pet bonus amounts together with a price for each skill. Other instances feed in through the
 * merge methods, which copy chosen fields key by key. Readers get totals, base values, or the
 * Skill records themselves, either as fresh copies or as the live dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common
{
    public class Skills
    {
        /// <summary>
        /// Chains to the full constructor with empty jars and zero prices, then stores only the pet
        /// bonuses, narrowed from long to int.
        /// </summary>
        public Skills(SkillJar petBonus) : this(new SkillJar(), new SkillJar(), 0, 0, 0, 0, 0)
        {
            SkillList[Skilltype.Strength].PetBonusValue = (int)petBonus.Strength;
            SkillList[Skilltype.Dexterity].PetBonusValue = (int)petBonus.Dexterity;
            SkillList[Skilltype.Intelligence].PetBonusValue = (int)petBonus.Intelligence;
            SkillList[Skilltype.Endurance].PetBonusValue = (int)petBonus.Endurance;
            SkillList[Skilltype.Luck].PetBonusValue = (int)petBonus.Luck;
        }

        public Skills(SkillJar standardSkill, SkillJar bonusSkill, double str_price, double dext_price, double intlg_price, double end_price, double luck_price)
        {
            // Each price is capped with Math.Min, so 12,000,000 is stored as 10,000,000 while 500
            // stays 500.
            SkillList = new()
            {
                { Skilltype.Strength, new() {Type = Skilltype.Strength, BaseValue = standardSkill.Strength, BonusValue = bonusSkill.Strength, PriceForNextLevel = Math.Min(10_000_000,str_price) }},
                { Skilltype.Dexterity, new() {Type = Skilltype.Dexterity, BaseValue = standardSkill.Dexterity, BonusValue = bonusSkill.Dexterity, PriceForNextLevel = Math.Min(10_000_000,dext_price) }},
                { Skilltype.Intelligence, new() { Type = Skilltype.Intelligence, BaseValue = standardSkill.Intelligence, BonusValue = bonusSkill.Intelligence, PriceForNextLevel = Math.Min(10_000_000,intlg_price)}},
                { Skilltype.Endurance, new() {Type = Skilltype.Endurance, BaseValue = standardSkill.Endurance, BonusValue = bonusSkill.Endurance, PriceForNextLevel = Math.Min(10_000_000,end_price) }},
                { Skilltype.Luck, new() { Type = Skilltype.Luck, BaseValue = standardSkill.Luck, BonusValue = bonusSkill.Luck, PriceForNextLevel = Math.Min(10_000_000,luck_price) }}
            };
        }

        /// <summary>
        /// Always holds exactly the five entries created by the constructor; every method indexes
        /// by key and relies on all five being present.
        /// </summary>
        Dictionary<Skilltype, Skill> SkillList { get; }

        public bool NullInitialized
        {
            get
            {
                if (SkillList != null)
                {
                    // Only base plus bonus is checked, so pet bonus and price are ignored, and
                    // base 3 with bonus -3 still counts as zero.
                    return SkillList.Values.All(s => (s.BaseValue + s.BonusValue) == 0);
                }
                return true;
            }
        }

        public Dictionary<Skilltype, long> getTotalSkills()
        {
            // Sums base and bonus for each key; PetBonusValue is not added on top.
            return SkillList.ToDictionary(entry => entry.Key, entry => entry.Value.BonusValue + entry.Value.BaseValue);
        }

        public Dictionary<Skilltype, long> getBaseSkills()
        {
            return SkillList.ToDictionary(entry => entry.Key, entry => entry.Value.BaseValue);
        }

        public Dictionary<Skilltype, Skill> getSkillList(bool copy = true)
        {
            if (copy)
            {
                // A copy reports bonus minus pet bonus, so a bonus of 50 with a pet bonus of 10
                // appears as 40; the new Skill objects leave this instance untouched.
                return SkillList.ToDictionary(entry => entry.Key, entry => new Skill() { BaseValue = entry.Value.BaseValue, BonusValue = entry.Value.BonusValue - entry.Value.PetBonusValue, PetBonusValue = entry.Value.PetBonusValue, PriceForNextLevel = entry.Value.PriceForNextLevel, Type = entry.Value.Type, calcedBonus = entry.Value.calcedBonus, calcedPetBonus = entry.Value.calcedPetBonus });
            }
            // Without copying, the live dictionary is returned and changes made through it alter
            // this instance.
            return SkillList;
        }

        /// <summary>
        /// The three flags choose which fields are copied; pet bonus and calculated values are
        /// never touched, and every key of other must already exist here.
        /// </summary>
        public void mergeCharacterSkills(Skills other, bool vBase = true, bool vBonus = true, bool vPrice = true)
        {
            foreach (var entry in other.SkillList)
            {
                if (vBase)
                    SkillList[entry.Key].BaseValue = other.SkillList[entry.Key].BaseValue;
                if (vBonus)
                    SkillList[entry.Key].BonusValue = other.SkillList[entry.Key].BonusValue;
                if (vPrice)
                    SkillList[entry.Key].PriceForNextLevel = other.SkillList[entry.Key].PriceForNextLevel;
            }
        }

        /// <summary>
        /// Only PetBonusValue is copied, leaving base, bonus, price and calculated values as they
        /// were.
        /// </summary>
        public void mergePetSkills(Skills other)
        {
            foreach (var entry in other.SkillList)
            {
                SkillList[entry.Key].PetBonusValue = other.SkillList[entry.Key].PetBonusValue;
            }
        }

        /// <summary>
        /// Compares base, bonus and price for each key; pet bonus and calculated values are
        /// ignored, and null or a non-Skills object gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Skills otherSkills = obj as Skills;

            if (otherSkills != null)
            {
                if (ReferenceEquals(this, otherSkills)) return true;

                foreach (var entry in this.SkillList)
                {
                    if (entry.Value.BaseValue != otherSkills.SkillList[entry.Key].BaseValue)
                        return false;
                    if (entry.Value.BonusValue != otherSkills.SkillList[entry.Key].BonusValue)
                        return false;
                    if (entry.Value.PriceForNextLevel != otherSkills.SkillList[entry.Key].PriceForNextLevel)
                        return false;
                }

                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // A constant hash keeps any two instances that Equals treats as equal on the same hash
            // value.
            return 0;
        }

        /// <summary>
        /// Both calculated values are overwritten and stored as doubles.
        /// </summary>
        public void changeCalcedBoni(Skilltype pType, long equipBonus, long petBonus)
        {
            SkillList[pType].calcedPetBonus = petBonus;
            SkillList[pType].calcedBonus = equipBonus;
        }

        public void changeBaseValue(Skilltype pType, long newVal)
        {
            // Changes only the base value, so totals shift by the same amount while bonuses stay
            // as they were.
            SkillList[pType].BaseValue = newVal;
        }
    }
}
