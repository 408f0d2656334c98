/*
 * Decides whether gems and items are worth equipping for an IEquippable, scores how much a
 * candidate item beats what is worn, picks the best gem from a bag list, and puts items into or
 * clears equipment slots. IsUsefulFor sends gems to IsGemUsefulFor and other items to
 * IsItemUsefulFor. CheckItemBoost compares candidate and worn items in both directions through
 * GetItemImprovement, which adds an attribute ratio, a socket bonus, a weapon damage ratio and a
 * hit-point rune share. Class data (main attribute, weapon gem multiplier) comes from
 * ClassConfigurationProvider.Config and luck limits from GlobalSettings.Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

public sealed class ItemEvaluator
{
    /// <summary>
    /// Gems are judged against the gem of the old item, which is null when there is no old item or
    /// it has no gem; other items go through class, restriction, socket and attribute checks.
    /// </summary>
    public static bool IsUsefulFor(IEquippable equippable, Item item, Settings settings, Item? old = null)
    {
        switch (item)
        {
            case Gem gem:
                return IsGemUsefulFor(equippable, gem, old?.Gem);

            default:
                return IsItemUsefulFor(equippable, item, old, settings);
        }
    }

    /// <summary>
    /// Returns a percent-style score, capped at 999.99, of how much itemToCheck improves on the
    /// worn item; 0 means no gain or not equippable. A non-None position replaces the slot taken
    /// from the item's own Position.
    /// </summary>
    public static double CheckItemBoost(IEquippable equippable, Item? itemToCheck,
        ItemType position = ItemType.None, bool checkAllPossibleSlots = false)
    {
        if (itemToCheck == null)
            return 0;

        if (itemToCheck.Position is ItemType.None)
            return 0;

        if (itemToCheck.Position is ItemType.Potion)
            return 0;

        if (!CanEquipItem(equippable, itemToCheck))
            return 0;

        // The compared item may be null when the slot is empty.
        var currentItem = position switch
        {
            ItemType.None => equippable.Equipment[itemToCheck.Position],
            _ => equippable.Equipment[position]
        };

        var positionsToCheck = new List<Item?>
        {
            currentItem,
        };

        if (checkAllPossibleSlots)
        {
            // Assassins may want to keep their shield, because they have two weapons!
            if (itemToCheck.Position == ItemType.Weapon && equippable.Class == ClassType.Assassin)
            {
                // An assassin's weapon also counts if it beats the item in the shield slot.
                positionsToCheck.Add(equippable.Equipment[ItemType.Shield]);
            }
        }

        var sum = 0.0;
        foreach (var oldItem in positionsToCheck)
        {
            // Despite the names, oldValue is the candidate's improvement over the worn item and
            // valueToCheck is the worn item's improvement over the candidate; e.g. attribute
            // points 100 worn vs 150 new give 50 and -33.3, so 50 is kept.
            double oldValue = GetItemImprovement(equippable, oldItem, itemToCheck);
            double valueToCheck = GetItemImprovement(equippable, itemToCheck, oldItem);
            if (valueToCheck >= oldValue)
                continue;

            // With several compared slots the best forward gain is kept; an empty slot gives the
            // reverse value 0, so any positive gain counts.
            sum = Math.Max(sum, oldValue);
        }

        return Math.Min(999.99, sum);
    }

    /// <summary>
    /// Returns the bag gem to socket into item, or null when none is better than the item's current
    /// gem for this class.
    /// </summary>
    public static (BagPosition Position, Gem Gem)? GetBestGemFor(IEquippable equippable, Item item,
        List<(BagPosition Position, Gem Gem)> gems)
    {
        if (gems.Count == 0)
        {
            return null;
        }

        var config = ClassConfigurationProvider.Config[equippable.Class];
        var mainAttribute = config.MainAttribute;

        // Gems are ranked by class value, highest first, so First() later yields the best
        // remaining gem.
        var gemWithValue = gems.Select(g => (g.Position, g.Gem, ItemEvaluator.GetGemValueForClass(equippable.Class, g.Gem)))
            .OrderByDescending(g => g.Item3).ToList();

        var currentItemGemValue = item.Gem == null ? 0 : GetGemValueForClass(equippable.Class, item.Gem);

        // When no bag gem has value for this class, a valuable current gem is kept; otherwise the
        // highest Luck gem above the current luck gem is offered.
        if (gemWithValue.All(v => v.Item3 == 0))
        {
            if (currentItemGemValue > 0)
            {
                return null;
            }
            
            //no gems with gem value found for my class, check for luck as others are interested .
            var currentLuck = item.Gem is { GemType: GemType.Luck } ? item.Gem.Value : 0;
            var bestLuckGem = gems.Where(g => g.Gem.GemType == GemType.Luck && g.Gem.Value > currentLuck)
                .OrderByDescending(g => g.Gem.Value).FirstOrDefault();

            // FirstOrDefault gives a default tuple with a null gem when no luck gem qualifies,
            // which this check detects.
            var (pos, gem) = bestLuckGem;
            if (pos != default || gem != null)
            {
                return (bestLuckGem.Position, bestLuckGem.Gem);
            }
            return null;
        }
        else
        {
            // Only gems strictly above the current gem's value stay, still ordered highest first.
            gemWithValue = gemWithValue.Where(g => g.Item3 > currentItemGemValue).ToList();
            if (gemWithValue.IsEmpty())
            {
                return null;
            }
        }

        var theGemWeShouldUse = gemWithValue.First();

        // special gems are all the time good!
        var gemType = theGemWeShouldUse.Gem.GemType;
        if (gemType is GemType.All or GemType.Legendary)
        {
            return (theGemWeShouldUse.Position, theGemWeShouldUse.Gem);
        }

        var attributeTypeOfGem = theGemWeShouldUse.Gem.GemType.ToSkillType();

        // how many gems do we already use on the main attribute? if it's both endu and the main, don't use it
        var itemsWithGems = equippable.Equipment.Items.Where(i => i.Gem != null).ToList();

        // on weapons, it's much with the endu gems, due to multiplication (weapon counts 5 times).
        var fiveTimesForWeaponEndurance = config.WeaponGemMultiplier;
        // Worn Constitution gems are counted, each on the weapon weighted by WeaponGemMultiplier.
        var constitutionGems = itemsWithGems
            .Sum(i => i.Gem.GemType == GemType.Constitution
                ? i.Position == ItemType.Weapon
                    ? fiveTimesForWeaponEndurance
                    : 1
                : 0);
        // Worn gems matching the main attribute are counted with the same weapon weighting.
        var attributeGems = itemsWithGems.Sum(i =>
        {
            var attributeTypeOfGem = i.Gem.GemType.ToSkillType();
            if (attributeTypeOfGem == mainAttribute)
            {
                return i.Position == ItemType.Weapon ? fiveTimesForWeaponEndurance : 1;
            }

            return 0;
        });
        var availableAttributeGems = attributeGems - constitutionGems;
        // Constitution is preferred once weighted main-attribute gems exceed constitution gems;
        // e.g. multiplier 5, a main gem on the weapon and one constitution gem elsewhere give 5 -
        // 1 = 4.
        var canUseConstitution = availableAttributeGems >= 1;

        if (canUseConstitution)
        {
            if (attributeTypeOfGem == Skilltype.Endurance)
                return (theGemWeShouldUse.Position, theGemWeShouldUse.Gem);
            // The top gem still wins if it is at least 10% above the current one, e.g. 110 against
            // 100; with a current value of 0 the ratio is infinite.
            if (theGemWeShouldUse.Item3 / (double)currentItemGemValue >= 1.1)
                return (theGemWeShouldUse.Position, theGemWeShouldUse.Gem);

            // Otherwise the most valuable Constitution gem left, or null if there is none.
            var endurance = gemWithValue
                .Where(g => g.Gem.GemType == GemType.Constitution)
                .Select(a => ((BagPosition Position, Gem Gem)?)(a.Position, a.Gem))
                .FirstOrDefault();
            return endurance;
        }

        if (attributeTypeOfGem == mainAttribute)
        {
            return (theGemWeShouldUse.Position, theGemWeShouldUse.Gem);
        }

        // Same 10% rule as above when constitution is not preferred.
        if (theGemWeShouldUse.Item3 / (double)currentItemGemValue >= 1.1)
            return (theGemWeShouldUse.Position, theGemWeShouldUse.Gem);

        // Otherwise the most valuable main-attribute gem left, or null.
        var gemMainAttribute = gemWithValue
            .Where(g => g.Gem.GemType.ToSkillType() == mainAttribute)
            .Select(a => ((BagPosition Position, Gem Gem)?)(a.Position, a.Gem))
            .FirstOrDefault();

        return gemMainAttribute;
    }

    /// <summary>
    /// Class All items pass before the companion shield check, so only class-bound shields are
    /// refused for companions.
    /// </summary>
    public static bool CanEquipItem(IEquippable equippable, Item item)
    {
        if (!item.CanEqip)
            return false;

        if (item.Class is ClassType.All)
            return true;

        if (equippable.IsCompanion && item.Position is ItemType.Shield)
            return false;

        // Weapons need the class's own weapon class; other items use the base armour class mapped
        // below.
        if (item is Weapon)
            return equippable.Class is ClassType.All || item.Class == equippable.Class.WeaponClass();

        if (item is Shield && equippable.Class is ClassType.Berserker or ClassType.DemonHunter or ClassType.BloodWeaver)
            return false;

        // A class value not listed here throws SwitchExpressionException, as the switch has no
        // default arm.
        return equippable.Class switch
        {
            ClassType.All     => true,
            ClassType.Warrior
                or ClassType.Berserker
                or ClassType.DemonHunter
                or ClassType.Paladin
                or ClassType.BloodWeaver                      => item.Class == ClassType.Warrior,
            ClassType.Mage
                or ClassType.BattleMage
                or ClassType.Necromancer
                or ClassType.PlagueDoctor                     => item.Class == ClassType.Mage,
            ClassType.Scout or ClassType.Assassin
                or ClassType.Druid
                or ClassType.Bard                             => item.Class == ClassType.Scout,
        };
    }

    public static void EquipItem(IEquippable equippable, Item itemToEquip, ItemType overridePosition = ItemType.None)
    {
        if (itemToEquip == null)
            return;

        if (!ItemEvaluator.CanEquipItem(equippable, itemToEquip))
            return;

        // The override wins only if it maps to a slot; types without a slot, like Potion, make the
        // call do nothing.
        var positionToEquip = overridePosition.EquipPosition() ?? itemToEquip.Position.EquipPosition();
        if (positionToEquip is not { } pos)
            return;

        // Writing is skipped when the slot already holds an equal item.
        if (object.Equals(equippable.Equipment[pos], itemToEquip))
            return;

        equippable.Equipment[pos] = itemToEquip;
    }

    public static void DeleteItem(IEquippable equippable, ItemType position)
    {
        // Types without an equipment slot leave the equipment unchanged.
        if (position.EquipPosition() is not { } pos)
            return;

        equippable.Equipment[pos] = null;
    }

    /// <summary>
    /// All and Legendary count double, e.g. value 30 gives 60; Constitution counts once; any other
    /// gem counts only if it matches the class main attribute, else 0.
    /// </summary>
    public static int GetGemValueForClass(ClassType classType, Gem gem)
    {
        var config = ClassConfigurationProvider.Config[classType];
        return gem.GemType switch
        {
            GemType.All or GemType.Legendary => gem.Value * 2,
            GemType.Constitution             => gem.Value,
            _ => gem.GemType.ToSkillType() == config.MainAttribute ? gem.Value : 0
        };
    }

    /// <summary>
    /// Returns the gain of itemToCheck over currentItem in percent points, e.g. 0.25 becomes 25; a
    /// null itemToCheck gives 0.
    /// </summary>
    private static double GetItemImprovement(IEquippable equippable, Item? currentItem, Item? itemToCheck)
    {
        if (itemToCheck == null)
            return 0;

        // Losing a socket rules the item out whatever its stats.
        if (currentItem?.HasSocket == true && !itemToCheck.HasSocket)
            return 0;

        var extraPointsForSocket = 0.0;
        // Gaining a socket adds 1.0, or 100 points after scaling, but only when a current item
        // exists.
        if (currentItem?.HasSocket == false && itemToCheck.HasSocket)
        {
            extraPointsForSocket += 1;
        }

        var config = ClassConfigurationProvider.Config[equippable.Class];
        var mainAttribute = config.MainAttribute;
        // Only the main attribute plus endurance count; a null current item counts as 0 points.
        var currentPoints = (currentItem?.Attributes[mainAttribute] + currentItem?.Attributes[Skilltype.Endurance]) ?? 0;
        var itemToCheckPoints = itemToCheck.Attributes[mainAttribute] + itemToCheck.Attributes[Skilltype.Endurance];

        double boostPercent;
        if (currentPoints is 0 && itemToCheckPoints is 0)
        {
            boostPercent = 0;
        }
        else
        {
            // Current 0 and new 250 give 0.25; current 200 and new 0 give -0.2; current 200 and
            // new 250 give 0.25.
            switch (currentPoints)
            {
                case 0:
                    boostPercent = itemToCheckPoints / 1000.0;
                    break;
                default:
                {
                    if (itemToCheckPoints == 0)
                    {
                        boostPercent = -currentPoints / 1000.0;
                    }
                    else
                    {
                        boostPercent = (double)itemToCheckPoints / currentPoints - 1;
                    }

                    break;
                }
            }
        }


        double averageDamageImprovement = 0;
        // E.g. average damage 100 worn against 120 new gives 0.2, then 1.0 after scaling.
        if (itemToCheck is Weapon weapon)
        {
            // This is the ratio minus one, so equal damage gives 0. A missing or
            // non-weapon current item gives 0.2, or 1 after scaling.
            averageDamageImprovement = (currentItem as Weapon)?.AverageDmg is { } d
                ? weapon.AverageDmg / d - 1
                : 0.2;

            // lets multiply by 5 to get the same scale!
            averageDamageImprovement *= 5;
        }

        // The rune share is divided by the ExtraHitPoints cap, so a rune filling the whole free
        // cap adds 1.0.
        var hpRuneValue = GetHpRuneValue(equippable, currentItem, itemToCheck);

        // 0.01 = 1% improvement (new / current -1)
        var improvementRatio = boostPercent
                               + (hpRuneValue / (double)RuneType.ExtraHitPoints.MaxValue())
                               + extraPointsForSocket
                               + averageDamageImprovement
            ;

        return improvementRatio * 100;
    }

    /// <summary>
    /// Counts the hit-point rune on newItem only up to the cap left by the other worn items, both
    /// compared items excluded; e.g. with 5 points free, a rune of 8 counts 5.
    /// </summary>
    private static double GetHpRuneValue(IEquippable equippable, Item? currentItem, Item newItem)
    {
        var existingHpRuneValue = (equippable.Equipment.Items.Except(
                [currentItem, newItem]).OfType<Item>()
            .Where(i => i.Rune?.RuneType is RuneType.ExtraHitPoints)
            .Sum(i => i.Rune!.Value));

        if (existingHpRuneValue >= RuneType.ExtraHitPoints.MaxValue())
            return 0;

        var maxRuneValue = newItem.Rune?.RuneType is RuneType.ExtraHitPoints ? newItem.Rune.Value : 0;
        var maxRuneToUse = Math.Min(maxRuneValue, RuneType.ExtraHitPoints.MaxValue() - existingHpRuneValue);

        return maxRuneToUse;
    }

    private static bool IsLuckOverLimit(double luck, double levelCap)
    {
        // Equals luck above 20 times levelCap, e.g. with levelCap 100, 2000 passes and 2001 is
        // over.
        return luck * 5 / (levelCap * 2) > 50;
    }

    /// <summary>
    /// An old Luck or All gem's value is taken out of current luck before the new gem is added.
    /// </summary>
    private static bool IsGemUsefulFor(IEquippable fightable, Gem gem, Gem? old)
    {
        // check how much luck gems are used
        if (gem.GemType == GemType.Luck)
        {
            if (GlobalSettings.Settings.RestrictLuckItems)
            {
                var luck = fightable.Luck;
                if (old is { GemType: Common.GemType.Luck or Common.GemType.All })
                {
                    luck = luck + gem.Value - old.Value;
                }
                else
                {
                    luck = luck + gem.Value;
                }
                
                var levelCap = fightable.Level + GlobalSettings.Settings.RestrictLuckItemsLevelDiff;
                if (IsLuckOverLimit(luck, levelCap))
                {
                    return false;
                }
            }

            return true;
        }

        var config = ClassConfigurationProvider.Config[fightable.Class];
        var mainAttribute = config.MainAttribute;
        // All, Constitution and Legendary gems are always useful; others only match the main
        // attribute.
        switch (gem.GemType)
        {
            case GemType.All:
            case GemType.Constitution:
            case GemType.Legendary:
                return true;
            default:
                var attributeType = gem.GemType.ToSkillType();
                return attributeType == mainAttribute;
        }
    }

    /// <summary>
    /// Checks run in order: class fit, rarity restriction, socket rule, then stats against the old
    /// item.
    /// </summary>
    private static bool IsItemUsefulFor(IEquippable equippable, Item itemToCheck, Item? oldItem, Settings settings)
    {
        if (itemToCheck == null)
            return false;

        if (!CanEquipItem(equippable, itemToCheck))
            return false;

        var type = equippable.IsCompanion ? settings.EquipRestrictionCompanion : settings.EquipRestrictionPlayer;
        // Companions and players have separate restriction settings; an unlisted value throws, as
        // the switch has no default arm.
        var isUsefulByRestrictions = type.GetEnum() switch
        {
            EquipmentRestriction.Everything      => true,
            EquipmentRestriction.EpicAndLegendary => itemToCheck.isEpic,
            EquipmentRestriction.OnlyLegendary    => itemToCheck.isLegendary,
        };

        if (!isUsefulByRestrictions)
        {
            return false;
        }

        // From level 25, any non-shield item without a socket is refused.
        if (equippable.Level >= 25 && !itemToCheck.HasSocket && itemToCheck.Position != ItemType.Shield)
        {
            return false;
        }

        if (oldItem == null)
            return true;

        if (itemToCheck.Constitution > 0)
            return true;

        // With the luck restriction on, the item must raise luck above the old item's luck plus
        // its Luck or All gem while staying under the limit; e.g. luck 500, old 40 plus gem 20,
        // new 80 gives 520.
        if (itemToCheck.Luck > 0)
        {
            if (!GlobalSettings.Settings.RestrictLuckItems)
            {
                return true;
            }

            var luck = equippable.Luck;

            // include the potential gem stone we may have on the old item
            var oldLuck = oldItem.Luck;
            if (oldItem.Gem is { GemType: GemType.Luck or GemType.All })
            {
                oldLuck += oldItem.Gem.Value;
            }

            // calculate the luck, as it would be with our equipment item, including removed luck!
            var luckIfWeWouldPutThisItem = luck + itemToCheck.Luck - oldLuck;
            var levelCap = equippable.Level + GlobalSettings.Settings.RestrictLuckItemsLevelDiff;
            if (!IsLuckOverLimit(luckIfWeWouldPutThisItem, levelCap) && itemToCheck.Luck > oldLuck)
            {
                return true;
            }
        }

        // The main stat of the base class makes the item useful.
        var mainSkill = equippable.Class.MainClassType();
        if (itemToCheck.Strength > 0 && mainSkill == ClassType.Warrior)
        {
            return true;
        }

        if (itemToCheck.Dexterity > 0 && mainSkill == ClassType.Scout)
        {
            return true;
        }

        if (itemToCheck.Intelligence > 0 && mainSkill == ClassType.Mage)
        {
            return true;
        }

        // EXCEPTED ONLY LUCK IS USEFUL?
        if (itemToCheck is { Strength: 0, Dexterity: 0, Intelligence: 0, Luck: 0 })
        {
            return true;
        }

        // Items whose only stats fit neither the class nor the luck rule are refused.
        return false;
    }
}
