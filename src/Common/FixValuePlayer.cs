/*
 * Holds a fixed snapshot of a fighter's stats and converts it into an equivalent fighter of
 * another class. The copying constructor reads every stat from any IFighter, and the stat getters
 * then recompute values from these stored fields, scaled by optional potion and pet factors. The
 * static toClass overloads build such a snapshot and hand it to the private toClass, which
 * rescales each attribute through the per-class weights in CONVERTION_DATA and then swaps main
 * attributes between class groups. getLife derives life from stamina, level, class and portal
 * modifier instead of returning the stored Life field.
 */
using System.Collections.Generic;

#nullable enable
namespace TorleLix.Common;

public sealed class FixValuePlayer : IFighter
{
    /// <summary>
    /// Used by toClass, which fills in the converted values through an object initializer.
    /// </summary>
    public FixValuePlayer()
    {
    }

    /// <summary>
    /// Copies the source's numeric stats once, so later changes to the source don't reach this
    /// object. MinDamage and MaxDamage both take the source's average weapon damage truncated to a
    /// whole number, so getAverageWeaponDamage here returns that same value. damageFactor is stored
    /// and used only by toClass, which divides the damage by it before converting.
    /// </summary>
    public FixValuePlayer(IFighter source, double damageFactor = 1)
    {
        ClassType = source.GetClass();
        Armor = source.getArmor();
        Strength = source.getStrength();
        Dexterity = source.getDexterity();
        Intelligence = source.getIntelligence();
        Stamina = source.getStamina();
        Luck = source.getLuck();
        Level = source.getLevel();
        Life = source.getLife();
        Enchantment = source.GetEnchantments();
        Name = source.getName();
        MinDamage = (long)source.getAverageWeaponDamage();
        MaxDamage = (long)source.getAverageWeaponDamage();
        DamageFactor = damageFactor;
        PortalDamageModifier = source.getPortalDamageModifier();
        // Must stay after the stat assignments above: getAllSkills reads the just-copied Strength,
        // Dexterity, Intelligence, Stamina and Luck, so moving this line earlier would build
        // Skills from zeros.
        Skills = new Skills((SkillJar)getAllSkills(), SkillJar.Empty, 0, 0, 0, 0, 0);
    }

    public ClassType ClassType { get; set; }
    public int Armor { get; set; }
    public long Strength { get; set; }
    public long Dexterity { get; set; }
    public long Intelligence { get; set; }
    public int Level { get; set; }
    public long Life { get; set; }
    public long Luck { get; set; }
    public double DamageFactor { get; set; }
    public long MaxDamage { get; set; }
    public long MinDamage { get; set; }
    public int PortalDamageModifier { get; set; }
    public string Name { get; set; }
    public long Stamina { get; set; }
    public Enchantment? Enchantment { get; set; }
    public Skills Skills { get; }

    public ClassType GetClass()
    {
        return ClassType;
    }

    public int getArmor()
    {
        return Armor;
    }

    /// <summary>
    /// Scales the stored stat by (1 + potion) * (1 + pet), treating a null factor as 0, and
    /// truncates toward zero. Example: Strength 1000 with potion 0.25 and pet 0.1 gives 1000 * 1.25
    /// * 1.1 = 1375.
    /// </summary>
    public long getStrength(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return (long)(Strength * (1 + pPotionFactor.GetValueOrDefault()) * (1 + pPetFactor.GetValueOrDefault()));
    }

    public long getDexterity(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return (long)(Dexterity * (1 + pPotionFactor.GetValueOrDefault()) * (1 + pPetFactor.GetValueOrDefault()));
    }

    public long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return (long)(Intelligence * (1 + pPotionFactor.GetValueOrDefault()) * (1 + pPetFactor.GetValueOrDefault()));
    }


    public int getLevel()
    {
        return Level;
    }

    /// <summary>
    /// Ignores the stored Life field and rebuilds life from the scaled stamina as stamina * class
    /// HealthMultiplier * (level + 1) * (1 + portal modifier / 100). Example: stamina 1000,
    /// multiplier 5, level 99 and portal modifier 10 give 1000 * 5 * 100 * 1.1 = 550000.
    /// </summary>
    public long getLife(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return (long)(getStamina(pPotionFactor.GetValueOrDefault(), pPetFactor.GetValueOrDefault())
                      * ClassConfigurationProvider.Config[GetClass()].HealthMultiplier
                      * (this.getLevel() + 1)
                      * (1 + this.getPortalDamageModifier() / 100.0d));
    }

    public long getLuck(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return (long)(Luck * (1 + pPotionFactor.GetValueOrDefault()) * (1 + pPetFactor.GetValueOrDefault()));
    }

    public long getMaxDamage()
    {
        return MaxDamage;
    }

    public long getMinDamage()
    {
        return MinDamage;
    }

    /// <summary>
    /// Floating division keeps the half on odd sums, e.g. 10 and 15 give 12.5.
    /// </summary>
    public double getAverageWeaponDamage()
    {
        return (this.getMinDamage() + this.getMaxDamage()) / 2.0;
    }

    public int getPortalDamageModifier()
    {
        return PortalDamageModifier;
    }

    public string getName()
    {
        return Name;
    }

    public long getStamina(double? pPotionFactor = null, double? pPetFactor = null)
    {
        // Same scaling as getStrength; getLife and toClass pass it the endurance factors.
        return (long)(Stamina * (1 + pPotionFactor.GetValueOrDefault()) * (1 + pPetFactor.GetValueOrDefault()));
    }

    /// <summary>
    /// Pairs each jar field with its stat, so the Endurance factors drive stamina.
    /// </summary>
    public DSkillJar getAllSkills(DSkillJar pPotionFactor = default, DSkillJar pPetFactor = default)
    {
        return new DSkillJar(
            this.getStrength(pPotionFactor.Strength, pPetFactor.Strength),
            this.getDexterity(pPotionFactor.Dexterity, pPetFactor.Dexterity),
            this.getIntelligence(pPotionFactor.Intelligence, pPetFactor.Intelligence),
            this.getStamina(pPotionFactor.Endurance, pPetFactor.Endurance),
            this.getLuck(pPotionFactor.Luck, pPetFactor.Luck));
    }

    /// <summary>
    /// Explicit IFighter member: a null Enchantment comes back as default(Enchantment).
    /// </summary>
    Enchantment IFighter.GetEnchantments()
    {
        return Enchantment ?? default;
    }

    public bool getCanSimulateFight()
    {
        return true;
    }

    /// <summary>
    /// Raises Stamina and adds the matching life, stamina * HealthMultiplier * (level + 1),
    /// truncated to int; unlike getLife it leaves out the portal modifier. Because getLife
    /// recomputes from Stamina, the added stamina shows up there with the modifier applied.
    /// Example: 10 stamina at level 49 with multiplier 4 adds 10 * 4 * 50 = 2000 to Life.
    /// </summary>
    public void addStamina(int stamina)
    {
        Stamina += stamina;
        double newLife = stamina * ClassConfigurationProvider.Config[GetClass()].HealthMultiplier * (this.getLevel() + 1);
        Life += (int)newLife;
    }

    /// <summary>
    /// Holds a weight for every class per attribute; convert rescales a value by newWeight /
    /// oldWeight. Each table lists all twelve classes, and the tables with 100 for every class give
    /// a ratio of 1 between any two classes.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<ClassType, double>> CONVERTION_DATA =
        new Dictionary<string, Dictionary<ClassType, double>>
        {
            {
                "Armor", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 20 },
                    { ClassType.Mage, 20 },
                    { ClassType.Scout, 60 },
                    { ClassType.DemonHunter, 60 },
                    { ClassType.Assassin, 60 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 20 },
                    { ClassType.Bard, 20 },
                    { ClassType.Necromancer, 20 },
                    { ClassType.Paladin, 45 },
                    { ClassType.PlagueDoctor, 45 }
                }
            },
            {
                "Life", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 100 },
                    { ClassType.Mage, 40 },
                    { ClassType.Scout, 80 },
                    { ClassType.DemonHunter, 80 },
                    { ClassType.Assassin, 80 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 40 },
                    { ClassType.Bard, 40 },
                    { ClassType.Necromancer, 40 },
                    { ClassType.Paladin, 60 },
                    {ClassType.PlagueDoctor, 60}
                }
            },
            {
                "MinDamage", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 45 },
                    { ClassType.BattleMage, 45 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 55 },
                    { ClassType.DemonHunter, 55 },
                    { ClassType.Assassin, 55 },
                    { ClassType.Berserker, 45 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 45 },
                    { ClassType.PlagueDoctor, 45 }
                }
            },
            {
                "PortalDamageModifier", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 100 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 100 },
                    { ClassType.DemonHunter, 100 },
                    { ClassType.Assassin, 100 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 100 },
                    { ClassType.PlagueDoctor, 100 }
                }
            },
            {
                "MaxDamage", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 45 },
                    { ClassType.BattleMage, 45 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 55 },
                    { ClassType.DemonHunter, 55 },
                    { ClassType.Assassin, 55 },
                    { ClassType.Berserker, 45 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 45 },
                    { ClassType.PlagueDoctor, 45 }
                }
            },
            {
                "Dexterity", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 100 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 100 },
                    { ClassType.DemonHunter, 100 },
                    { ClassType.Assassin, 100 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 100 },
                    { ClassType.PlagueDoctor, 100 }
                }
            },
            {
                "Intelligence", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 100 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 100 },
                    { ClassType.DemonHunter, 100 },
                    { ClassType.Assassin, 100 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 100 },
                    { ClassType.PlagueDoctor, 100 }
                }
            },
            {
                "Luck", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 100 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 100 },
                    { ClassType.DemonHunter, 100 },
                    { ClassType.Assassin, 100 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 100 },
                    { ClassType.PlagueDoctor, 100 }
                }
            },
            {
                "Strength", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 100 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 100 },
                    { ClassType.DemonHunter, 100 },
                    { ClassType.Assassin, 100 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 100 },
                    { ClassType.PlagueDoctor, 100 }
                }
            },
            {
                "Stamina", new Dictionary<ClassType, double>
                {
                    { ClassType.Warrior, 100 },
                    { ClassType.BattleMage, 100 },
                    { ClassType.Mage, 100 },
                    { ClassType.Scout, 100 },
                    { ClassType.DemonHunter, 100 },
                    { ClassType.Assassin, 100 },
                    { ClassType.Berserker, 100 },
                    { ClassType.Druid, 100 },
                    { ClassType.Bard, 100 },
                    { ClassType.Necromancer, 100 },
                    { ClassType.Paladin, 100 },
                    { ClassType.PlagueDoctor, 100 }
                }
            }
        };

    /// <summary>
    /// Divides by the old class weight before multiplying by the new one in double arithmetic, then
    /// truncates. Example: Armor 1000 from Warrior (100) to Mage (20) gives 1000 / 100 * 20 = 200;
    /// Life 50000 from Mage (40) to Warrior (100) gives 125000. An attribute name or class missing
    /// from the table throws KeyNotFoundException.
    /// </summary>
    private static long convert(ClassType oldClass, ClassType newClass, string attribute, long oldValue)
    {
        var convertionFactor = CONVERTION_DATA[attribute];
        var oldClassFactor = convertionFactor[oldClass];
        var newClassFactor = convertionFactor[newClass];
        long result = (long)((oldValue / oldClassFactor) * newClassFactor);
        return result;
    }

    /// <summary>
    /// Snapshots the source with the given damage factor, then converts it with potion and pet
    /// bonuses applied to the stats.
    /// </summary>
    public static FixValuePlayer toClass(IFighter source, ClassType newClass, DSkillJar potionBoni, DSkillJar petBoni, bool pOverride = false, double damageFactor = 1)
    {
        return new FixValuePlayer(source, damageFactor).toClass(newClass, potionBoni, petBoni, pOverride);
    }

    /// <summary>
    /// Converts without bonuses and with a damage factor of 1.
    /// </summary>
    public static FixValuePlayer toClass(IFighter source, ClassType newClass, bool pOverride = false)
    {
        return new FixValuePlayer(source).toClass(newClass, DSkillJar.Empty, DSkillJar.Empty, pOverride);
    }

    /// <summary>
    /// Treats this snapshot as the old class. The bonuses are baked into the converted stats, so
    /// the result reads its plain stats without factors. Armor, level and portal modifier are
    /// carried over without bonuses.
    /// </summary>
    private FixValuePlayer toClass(ClassType newClass, DSkillJar potionBoni, DSkillJar petBoni, bool pOverride = false)
    {
        // True when the old and new classes sit in the two given groups, in either order;
        // GetClass() here is this snapshot's class, not the new one.
        bool isConversionBetweenTypes(List<ClassType> classTypeOne, List<ClassType> classTypeOther)
        {
            if (classTypeOne.Contains(GetClass()) && classTypeOther.Contains(newClass)) return true;
            if (classTypeOther.Contains(GetClass()) && classTypeOne.Contains(newClass)) return true;
            return false;
        }

        // For the same class without pOverride, returns this snapshot itself, unconverted and
        // without potion or pet bonuses.
        if (newClass == GetClass() && !pOverride) return this;
        // Life comes from getLife, so it is rebuilt from the boosted stamina rather than taken
        // from the stored Life. Damage is divided by DamageFactor before rescaling, e.g. MaxDamage
        // 300 with factor 1.5 becomes 200 first.
        FixValuePlayer temp = new FixValuePlayer
        {
            Name = $"{getName()} ({newClass})",
            ClassType = newClass,
            Armor = (int)convert(GetClass(), newClass, "Armor", getArmor()),
            Level = getLevel(),
            Life = convert(GetClass(), newClass, "Life", getLife(potionBoni.Endurance, petBoni.Endurance)),
            Stamina = convert(GetClass(), newClass, "Stamina", getStamina(potionBoni.Endurance, petBoni.Endurance)),
            Dexterity = convert(GetClass(), newClass, "Dexterity", getDexterity(potionBoni.Dexterity, petBoni.Dexterity)),
            Intelligence = convert(GetClass(), newClass, "Intelligence", getIntelligence(potionBoni.Intelligence, petBoni.Intelligence)),
            Luck = convert(GetClass(), newClass, "Luck", getLuck(potionBoni.Luck, petBoni.Luck)),
            Strength = convert(GetClass(), newClass, "Strength", getStrength(potionBoni.Strength, petBoni.Strength)),
            MaxDamage = convert(GetClass(), newClass, "MaxDamage", (long)(getMaxDamage() / (double)DamageFactor)),
            MinDamage = convert(GetClass(), newClass, "MinDamage", (long)(getMinDamage() / (double)DamageFactor)),
            PortalDamageModifier = (int)convert(GetClass(), newClass, "PortalDamageModifier", getPortalDamageModifier())
        };

        // The three groups don't overlap, so at most one swap fires per conversion. DemonHunter,
        // Necromancer, Paladin and PlagueDoctor are in no list and keep their attributes in place.
        // Example: a Mage with Intelligence 5000 and Strength 100 converted to Warrior ends with
        // Strength 5000 and Intelligence 100.
        if (isConversionBetweenTypes(
                new List<ClassType> { ClassType.Mage, ClassType.Druid, ClassType.Bard },
                new List<ClassType> { ClassType.Warrior, ClassType.BattleMage, ClassType.Berserker }))
        {
            (temp.Strength, temp.Intelligence) = (temp.Intelligence, temp.Strength);
        }

        // The Warrior group and Scout/Assassin trade Strength and Dexterity.
        if (isConversionBetweenTypes(
                new List<ClassType> { ClassType.Warrior, ClassType.BattleMage, ClassType.Berserker },
                new List<ClassType> { ClassType.Scout, ClassType.Assassin }))
        {
            (temp.Strength, temp.Dexterity) = (temp.Dexterity, temp.Strength);
        }

        // The Mage group and Scout/Assassin trade Dexterity and Intelligence.
        if (isConversionBetweenTypes(
                new List<ClassType> { ClassType.Mage, ClassType.Druid, ClassType.Bard },
                new List<ClassType> { ClassType.Scout, ClassType.Assassin }))
        {
            (temp.Dexterity, temp.Intelligence) = (temp.Intelligence, temp.Dexterity);
        }

        return temp;
    }
}
