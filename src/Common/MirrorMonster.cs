/*
 * Builds a plain Monster that copies an account's class, level, armor, attributes, life, damage
 * values and portal bonus, but keeps this mirror monster's own dungeon level. Each call returns a
 * new object, and the mirror monster itself is left unchanged.
 */
namespace TorleLix.Common
{

    public class MirrorMonster : Monster
    {
        public Monster initMirrorMonster(Account acc)
        {
            var result = new Monster
            {
                Armor = acc.Armor,
                ClassType = acc.Class,
                Dexterity = acc.getDexterity(),
                Intelligence = acc.getIntelligence(),
                Level = acc.Level,
                Life = acc.getLife(),
                Luck = acc.getLuck(),
                MaxDamage = acc.getMaxDamage(),
                MinDamage = acc.getMinDamage(),
                AverageWeaponDamage = acc.getAverageWeaponDamage(),
                PortalDamageModifier = acc.PortalDamageBonus,
                Name = acc.Name,
                Stamina = acc.getStamina(),
                Strength = acc.getStrength(),
                DungeonLevel = this.DungeonLevel
            };
            return result;
        }
    }
}
