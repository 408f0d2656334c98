/*
 * Exposes a fighter's stats to the simulator. The attribute and life getters take optional potion
 * and pet factors, alongside level, armor, damage range, portal modifier and class.
 * GetEnchantments has a default body returning Enchantment.None, so implementers need not provide
 * it.
 */
namespace TorleLix.Common
{
    public interface IFighter
    {
        Skills Skills { get; }

        ClassType GetClass();

        int getArmor();

        long getDexterity(double? pPotionFactor = null, double? pPetFactor = null);

        long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null);

        int getLevel();

        long getLife(double? pPotionFactor = null, double? pPetFactor = null);

        long getLuck(double? pPotionFactor = null, double? pPetFactor = null);

        DSkillJar getAllSkills(DSkillJar pPotionFactor = default, DSkillJar pPetFactor = default);

        long getMaxDamage();

        long getMinDamage();

        double getAverageWeaponDamage();

        int getPortalDamageModifier();

        string getName();

        long getStamina(double? pPotionFactor = null, double? pPetFactor = null);

        long getStrength(double? pPotionFactor = null, double? pPetFactor = null);

        bool getCanSimulateFight();

        public Enchantment GetEnchantments() => Enchantment.None;
    }
}
