/*
 * Derives a fighter's attribute totals and maximum hit points from a player or a companion. The
 * player constructor copies level, class, equipment, potions, portal and pet bonuses from that
 * player. The companion constructor takes its level, class and equipment from the companion, and
 * its base skills, potions, portal and pet bonuses from the owning account. TotalAttributes stacks
 * item attributes, class multipliers, gems, base skills, potions and pet bonuses in a fixed order,
 * and HitPoints turns the endurance in that result into maximum HP.
 */
using System.ComponentModel;

namespace TorleLix.Common;

public sealed class UpgradeableFighter
{
    /// <summary>
    /// Added per attribute to the item and gem totals in TotalAttributes, before potions and pets.
    /// </summary>
    public Dictionary<Skilltype, long> AttributeBasis;
    public ClassType Class;
    public Equipment Equipment;
    public int GladiatorLvl;
    public bool IsCompanion;
    public int Level;
    public string Name;
    /// <summary>
    /// Used as a direct multiplier in TotalAttributes, so a value of 0.1 adds 10%.
    /// </summary>
    public Dictionary<Skilltype, double> PetAttributeBonusPerc;
    public int PortalDamageBonus;
    /// <summary>
    /// Read as a percentage in HitPoints.
    /// </summary>
    public int PortalHpBonus;
    public List<Potion> Potions;

    public UpgradeableFighter(Player player)
    {
        Name = player.Name;
        PetAttributeBonusPerc = Enum.GetValues<Skilltype>().ToDictionary(typ => typ, player.getPetBonus);
        PortalHpBonus = player.PortalLifeBonus;
        PortalDamageBonus = player.PortalDamageBonus;
        IsCompanion = false;
        Level = player.Level;
        Class = player.Class;
        AttributeBasis = player.Skills.getBaseSkills();
        Equipment = player.Equipment.Clone();
        // Empty potion slots are dropped.
        Potions = new[] { player.Potion1, player.Potion2, player.Potion3 }.Where(a => a is not null).ToList();

        // Only accounts get a gladiator level, and any other player keeps the default of 0.
        if (player is Account account)
        {
            GladiatorLvl = account.Underworld.Buildings[UnderworldBuildingType.GladiatorTrainer].Level;
        }
    }

    public UpgradeableFighter(Companion companion)
    {
        var player = companion.Account;
        Name = companion.GetClass() switch
        {
            ClassType.Scout => "Kunigunde",
            ClassType.Warrior => "Bert",
            ClassType.Mage => "Mark",
            _ => "Unknown"
        };
        PetAttributeBonusPerc = Enum.GetValues<Skilltype>().ToDictionary(typ => typ, player.getPetBonus);
        PortalHpBonus = player.PortalLifeBonus;
        PortalDamageBonus = player.PortalDamageBonus;
        IsCompanion = true;
        Level = companion.Level;
        Class = companion.GetClass();
        // The companion uses its account's base skills rather than values of its own.
        AttributeBasis = player.Skills.getBaseSkills();
        Equipment = companion.Equipment.Clone();
        Potions = new[] { player.Potion1, player.Potion2, player.Potion3 }.Where(a => a is not null).ToList();
        GladiatorLvl = companion.Account.Underworld.Buildings[UnderworldBuildingType.GladiatorTrainer].Level;
    }

    /// Gathers the bonus stats from equipment, pets, excalibur, and the players raw stats
    public Dictionary<Skilltype, long> TotalAttributes()
    {
        // Every attribute starts at 0, so each later step can add to it.
        var bonus = Enum.GetValues<Skilltype>().ToDictionary(static a => a, static _ => 0L);

        /// Equipped items
        foreach ((_, var item) in Equipment)
        {
            if (item is { } item2)
            {
                foreach (Skilltype attribute in Enum.GetValues<Skilltype>())
                {
                    bonus[attribute] += item2.GetAttribute(attribute);
                }
            }
        }

        /// Berserker stats
        double? berserkMul = Class == ClassType.Berserker ? 1.1111 : null;
        // Berserkers scale only item attributes by 1.1111, with truncation, before gems are added.
        if (berserkMul.HasValue)
        {
            foreach (Skilltype typ in Enum.GetValues<Skilltype>())
            {
                bonus[typ] = (long)Math.Truncate(bonus[typ] * berserkMul.Value);
            }
        }

        /// gems, runes, wow what a mess
        foreach ((_, var item) in Equipment)
        {
            var gem = item?.Gem;
            if (gem == null)
            {
                continue;
            }

            var value = gem.Value;
            // A weapon gem counts twice, except on companions.
            if (item is Weapon && !IsCompanion)
            {
                value *= 2;
            }

            switch (gem.GemType)
            {
                case GemType.All:
                    {
                        foreach (Skilltype typ in Enum.GetValues<Skilltype>())
                        {
                            bonus[typ] += value;
                        }
                        break;
                    }
                case GemType.Legendary:
                    {
                        // Legendary gems add to both endurance and the class's main attribute.
                        bonus[Skilltype.Endurance] += value;
                        bonus[Class.MainAttribute()] += value;
                        break;
                    }
                case GemType.Strength:
                    {
                        bonus[Skilltype.Strength] += value;
                        break;
                    }
                case GemType.Dexterity:
                    {
                        bonus[Skilltype.Dexterity] += value;
                        break;
                    }
                case GemType.Intelligence:
                    {
                        bonus[Skilltype.Intelligence] += value;
                        break;
                    }
                case GemType.Constitution:
                    {
                        // Constitution gems add to endurance.
                        bonus[Skilltype.Endurance] += value;
                        break;
                    }
                case GemType.Luck:
                    bonus[Skilltype.Luck] += value;
                    break;
            }
        }

        /// Warmage stats
        var warmageMul = Class == ClassType.WarMage ? 0.1111 : 0;
        /// Pet stats
        var multipliers = PetAttributeBonusPerc;
        // For each attribute, in this order: the WarMage 11.11% of items and gems, the item and
        // gem total itself, the base skill, a matching potion's share of that subtotal, then the
        // pet share of the result. For example, 1000 from items and gems, 500 base, a 25% potion
        // and 10% pet give 1500, then 1875, then 2062.
        foreach ((var skillType, var skillValue) in bonus)
        {

            var newVal = (long)Math.Truncate(skillValue * warmageMul);
            newVal += skillValue;
            newVal += AttributeBasis[skillType];
            // Only the first matching potion counts.
            var potion = Potions.Where(a => a.PotionType == skillType.GetPotionType()).FirstOrDefault();
            if (potion != null)
            {
                newVal += (long)(newVal * potion.PotionSize.Effect());
            }

            var pet_bonus = (long)(newVal * multipliers[skillType]);
            newVal += pet_bonus;
            bonus[skillType] = newVal;
        }

        return bonus;
    }

    /// Gathers the maximum hitpoints based on level, class, potion, portal and whatever
    public long HitPoints(Dictionary<Skilltype, long> attributes)
    {
        var vit = attributes[Skilltype.Endurance];
        // HP per point of endurance depends on class, companion warriors get more than player
        // warriors, and unlisted classes throw.
        double hpMul = Class switch
        {
            ClassType.Warrior when IsCompanion => 6.1,
            ClassType.Warrior => 5,
            ClassType.Paladin => 6,
            ClassType.WarMage => 5,
            ClassType.Druid => 5,
            ClassType.Scout => 4,
            ClassType.Assassin => 4,
            ClassType.Berserker => 4,
            ClassType.DemonHunter => 4,
            ClassType.Necromancer => 4,
            ClassType.PlagueDoctor => 4,
            ClassType.Mage => 2,
            ClassType.Bard => 2,
            var invalid => throw new InvalidEnumArgumentException(invalid.ToString() ?? "")
        };
        var vitality = (long)Math.Truncate(vit * hpMul);
        // For example, 1000 endurance × 5 = 5000, multiplied by level 100 + 1, gives 505000.
        vitality *= Level + 1;

        // An eternal life potion adds 25%, applied before the portal and rune bonuses.
        if (Potions.Where(a => a.PotionType == PotionType.Eternal_Life).FirstOrDefault() is not null)
        {
            vitality = (long)Math.Truncate(vitality * 1.25);
        }

        // The portal and rune percentages apply one after another and compound. For example,
        // 505000 with a 10% portal becomes 555500, and 5% from runes then makes 583275.
        var portalMul = PortalHpBonus / 100.0;
        var portalFlat = (long)(vitality * portalMul);
        vitality += portalFlat;

        var runeHp = 0;
        // Sums every extra hit point rune across the equipment, skipping empty slots and items
        // without a rune.
        foreach (var rune in Equipment.Values.Select(static a => a?.Rune).OfType<Rune>())
        {
            if (rune.RuneType == RuneType.ExtraHitPoints)
            {
                runeHp += rune.Value;
            }
        }

        var runebonus = (long)Math.Truncate(vitality * (runeHp / 100.0));
        vitality += runebonus;

        return vitality;
    }
}
