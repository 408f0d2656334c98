/*
 * Base for fighters whose stats come from equipped items. Each stat getter sums the matching item
 * stats, epic values and gems, scales the sum by a class factor, adds the skill's base value and
 * optional potion and pet boni, and writes the boni it computed into Skills. Reading a stat
 * therefore also updates Skills. Equipping items and replacing Skills raise PropertyChanged unless
 * IsSimulation is set. Clone shares Equipment and Skills with the original, while Copy gives the
 * copy its own.
 */
#pragma warning disable CA2223,CA1309,CA1305,CA1873

using System.ComponentModel;

namespace TorleLix.Common;

public abstract class EquippableFighter : BaseClass, IEquippableFighter
{
    #region fields

    /// <summary>
    /// A public field that Copy replaces with a clone; Clone leaves it shared between the original
    /// and the copy.
    /// </summary>
    public Equipment Equipment = new();
    private Skills skills;

    #endregion

    #region constructor

    protected EquippableFighter(string className) : base(className)
    {
        // Starts with empty skills, so skills is already set before any getter reads it.
        Skills = new(default, default, 0, 0, 0, 0, 0);
    }

    #endregion

    #region events

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion

    #region abstract methods

    public abstract ClassType GetClass();
    public abstract int getLevel();
    public abstract long getMaxDamage();
    public abstract long getMinDamage();
    public abstract double getAverageWeaponDamage();
    public abstract int getPortalDamageModifier();
    public abstract string getName();
    public abstract int getWeaponGemFactor();
    public abstract int getPortalLifeModifier();

    #endregion

    #region properties

    public virtual IFighter[] SimulatorEnemies => [];

    public long MainStat
    {
        get
        {
            // The class is first reduced to its main class; a main class other than Warrior, Mage
            // or Scout gives 0.
            return ClassTypeExtension.MainClassType(GetClass()) switch
                   {
                       ClassType.Warrior  => getStrength(),
                       ClassType.Mage     => getIntelligence(),
                       ClassType.Scout    => getDexterity(),
                       _                  => 0
                   };
        }
    }

    /// <summary>
    /// This is an explicit cast, so the weapon slot must hold a Weapon or be empty; any other item
    /// makes this throw InvalidCastException.
    /// </summary>
    public Weapon? Weapon => (Weapon?)Equipment[ItemEquipPos.Weapon];
    public Item? OffHand => Equipment[ItemEquipPos.Shield];

    public double DamageFactor
    {
        get
        {
            return GetClass() switch
                   {
                       ClassType.Warrior => 1,
                       ClassType.Mage => 1,
                       ClassType.Scout => 1,
                       ClassType.Druid => 1/3d,
                       ClassType.Paladin => 1,
                       ClassType.Assassin => 0.625,
                       ClassType.Bard => 1,
                       ClassType.Necromancer => 0.5556,
                       ClassType.DemonHunter => 1,
                       ClassType.WarMage => 1,
                       ClassType.Berserker => 1,
                       ClassType.PlagueDoctor => 1,
                       _ => 1
                   };
        }
    }

    /// <summary>
    /// The strength, dexterity, intelligence, luck and life checks each recompute through
    /// getSkills, which overwrites the boni stored in Skills with zero-factor values.
    /// </summary>
    public bool CanSimulateFight => getStrength() != 0
                                 && getArmor() != 0
                                 && getDexterity() != 0
                                 && getIntelligence() != 0
                                 && getLevel() != 0
                                 && getLife() != 0
                                 && getLuck() != 0
                                 && getMaxDamage() != 0
                                 && getMinDamage() != 0
                                 && getStrength() != 0;

    public bool IsSimulation { get; set; }
    public Skills Skills
    {
        get => skills!;
        set
        {
            // An equal value is ignored, so assigning the same skills again raises no event.
            if (skills == null || !skills.Equals(value))
            {
                skills = value;
                NotifyPropertyChanged("Skills");
            }
        }
    }

    #endregion

    #region methods

    /// <summary>
    /// MemberwiseClone is shallow: Equipment and Skills stay shared, so equipping an item on the
    /// clone also changes the original's items. Clearing PropertyChanged stops the original's
    /// subscribers from hearing events from the clone.
    /// </summary>
    public IEquippableFighter Clone(bool isSimulation = false)
    {
        var clonedObject = (EquippableFighter)MemberwiseClone();
        clonedObject.PropertyChanged = null;
        clonedObject.IsSimulation = isSimulation;
        return clonedObject;
    }

    public void equipItem(IItem pItem, ItemType overridePosition = ItemType.None)
    {
        // A non-null pItem that is not an Item makes this cast throw; a null item or one this
        // class can't wear is ignored.
        var equipItem = (Item?)pItem;
        if (equipItem is null || !canEquipItem(equipItem))
        {
            return;
        }

        // The override position wins when it maps to an equip slot; otherwise the item's own
        // position is used, and if neither maps, the call does nothing.
        if ((ItemTypeExtensions.EquipPosition(overridePosition)
             ?? ItemTypeExtensions.EquipPosition(equipItem.Position)) is not { } position)
        {
            return;
        }

        // Equipping an equal item again changes nothing and raises no event.
        if (Equals(Equipment[position], equipItem))
        {
            return;
        }

        Equipment[position] = equipItem;

        NotifyPropertyChanged($"{position}");
    }

    public IItem? getIItem(ItemType position)
    {
        return getItem(position);
    }

    public IFighter convertToClass(ClassType ct,
                                   DSkillJar potionBoni,
                                   DSkillJar petBoni,
                                   bool pOverride = false,
                                   double damageFactor = 1)
    {
        var f = FixValuePlayer.toClass(this,
                                       ct,
                                       potionBoni,
                                       petBoni,
                                       pOverride,
                                       damageFactor);
        // A level of 5 with a setting of -10 gives -5, which is then raised to 1.
        f.Level += GlobalSettings.Settings.SimulationRelativeLevel;
        if (f.Level < 1)
        {
            f.Level = 1;
        }

        return f;
    }

    public IFighter convertToClass(ClassType ct,
                                   bool pOverride = false,
                                   double damageFactor = 1)
    {
        var f = FixValuePlayer.toClass(this,
                                       ct,
                                       DSkillJar.Empty,
                                       DSkillJar.Empty,
                                       pOverride,
                                       damageFactor);
        f.Level += GlobalSettings.Settings.SimulationRelativeLevel;
        if (f.Level < 1)
        {
            f.Level = 1;
        }

        return f;
    }

    /// <summary>
    /// Shield armor is not counted in the total.
    /// </summary>
    public virtual int getArmor()
    {
        var ac = 0;
        foreach (var item in getItems())
        {
            if (item.Position != ItemType.Shield)
            {
                ac += item.Armor;
            }
        }

        return ac;
    }

    /// <summary>
    /// A null factor counts as 0, so no potion or pet bonus is added.
    /// </summary>
    public virtual long getStrength(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Strength,
                         GemType.Strength,
                         pPotionFactor ?? 0,
                         pPetFactor ?? 0);
    }

    public virtual long getDexterity(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Dexterity,
                         GemType.Dexterity,
                         pPotionFactor ?? 0,
                         pPetFactor ?? 0);
    }

    public virtual long getIntelligence(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Intelligence,
                         GemType.Intelligence,
                         pPotionFactor ?? 0,
                         pPetFactor ?? 0);
    }

    public virtual long getStamina(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Endurance,
                         GemType.Constitution,
                         pPotionFactor ?? 0,
                         pPetFactor ?? 0);
    }

    public virtual long getLuck(double? pPotionFactor = null, double? pPetFactor = null)
    {
        return getSkills(Skilltype.Luck,
                         GemType.Luck,
                         pPotionFactor ?? 0,
                         pPetFactor ?? 0);
    }

    public virtual DSkillJar getAllSkills(DSkillJar pPotionFactor = default, DSkillJar pPetFactor = default)
    {
        return new(getStrength(pPotionFactor.Strength, pPetFactor.Strength),
                   getDexterity(pPotionFactor.Dexterity, pPetFactor.Dexterity),
                   getIntelligence(pPotionFactor.Intelligence, pPetFactor.Intelligence),
                   getStamina(pPotionFactor.Endurance, pPetFactor.Endurance),
                   getLuck(pPotionFactor.Luck, pPetFactor.Luck)
                  );
    }

    public virtual long getLife(double? pPotionFactor = null, double? pPetFactor = null)
    {
        // Multiplies stamina by the class life multiplier, by level + 1 and by the portal bonus,
        // then truncates. Stamina 100, multiplier 2, level 9 and portal modifier 10 give 100 × 2 ×
        // 10 × 1.1 = 2200.
        return (long)(getStamina(pPotionFactor ?? 0, pPetFactor ?? 0) * GetClass().LifeMultiplier() * (getLevel() + 1) *
                      (1 + getPortalLifeModifier() / 100.0));
    }

    Enchantment IFighter.GetEnchantments()
    {
        var additionalLife = getItems().Select(v => v.Enchantment);
        // ORs together the enchantment flags of all equipped items; with no items the result is
        // None.
        return additionalLife.Any() ? additionalLife.Aggregate((a, b) => a | b) : Enchantment.None;
    }

    /// <summary>
    /// Unlike Clone, the copy gets its own Equipment, so changing its items leaves the original's
    /// items alone.
    /// </summary>
    public IEquippableFighter Copy(bool isSimulation = false)
    {
        var clonedObject = (EquippableFighter)MemberwiseClone();
        clonedObject.PropertyChanged = null;
        clonedObject.Equipment = Equipment.Clone();
        // getSkills writes the computed boni into Skills, so the copy gets skills of its own.
        clonedObject.skills = new(default, default, 0, 0, 0, 0, 0);
        // Both the character skills and the pet skills of the original are merged into the new,
        // empty skills.
        clonedObject.skills.mergeCharacterSkills(Skills);
        clonedObject.skills.mergePetSkills(Skills);
        clonedObject.IsSimulation = isSimulation;
        return clonedObject;
    }

    public bool getCanSimulateFight()
    {
        return CanSimulateFight;
    }

    /// <summary>
    /// Built from computed stats and the name, so fighters with different gear but equal totals
    /// share a hash; each getter call here also rewrites the Skills boni.
    /// </summary>
    public virtual long Get64HashCode()
    {
        return HashGen.GetHashCodeInt64($"{getLevel()}-{getPortalDamageModifier()}" +
                             $"-{getLife()}-{getMaxDamage()}-{getStrength()}-{getIntelligence()}" +
                             $"-{getDexterity()}-{getStamina()}-{getLuck()}-{getArmor()}" +
                             $"-{getAverageWeaponDamage()}-{((IFighter)this).GetEnchantments()}" +
                             $"-{getName()}");
    }

    public virtual void NotifyPropertyChanged(string propertyName)
    {
        // Nothing is raised for simulation copies, and the handler is called through
        // BaseProgram.InvokeEvent rather than directly.
        if (!IsSimulation && PropertyChanged is { } handler)
        {
            BaseProgram.InvokeEvent(handler, this, new(propertyName));
        }
    }

    /// <summary>
    /// Items that cannot be equipped are rejected, and items with class 0 fit every class. Paladin
    /// takes Warrior items and Necromancer takes Mage items. The hybrid classes compare the raw
    /// class value with one number for weapons and another for other items; for example, Assassin
    /// takes weapons of value 1 and other items of value 3. Berserker and DemonHunter never take
    /// shields.
    /// </summary>
    public virtual bool canEquipItem(Item item)
    {
        if (!item.CanEqip)
        {
            return false;
        }

        if (item.Class == 0)
        {
            return true;
        }

        return GetClass() switch
               {
                   ClassType.All           => true,
                   ClassType.Warrior       => item.Class == ClassType.Warrior,
                   ClassType.Paladin       => item.Class == ClassType.Warrior,
                   ClassType.Mage          => item.Class == ClassType.Mage,
                   ClassType.Necromancer   => item.Class == ClassType.Mage,
                   ClassType.Scout         => item.Class == ClassType.Scout,
                   ClassType.Berserker     => item.Class == ClassType.Warrior && item is not Shield,

                   ClassType.Assassin      => (int)item.Class == (item is Weapon ? 1 : 3),
                   ClassType.WarMage       => (int)item.Class == (item is Weapon ? 1 : 2),
                   ClassType.PlagueDoctor  => (int)item.Class == (item is Weapon ? 1 : 2),
                   ClassType.DemonHunter   => (int)item.Class == (item is Weapon ? 3 : 1) && item is not Shield,
                   ClassType.Druid         => (int)item.Class == (item is Weapon ? 2 : 3),
                   ClassType.Bard          => (int)item.Class == (item is Weapon ? 2 : 3),
               };
    }
    public Item? getItem(ItemType position)
    {
        // Slot types that have no equip position give null.
        if (ItemTypeExtensions.EquipPosition(position) is not { } pos)
        {
            return null;
        }
        return getItem(pos);
    }

    public Item? getItem(ItemEquipPos position)
    {
        return Equipment[position];
    }

    /// <summary>
    /// Positions without an equip slot are ignored, and clearing a slot raises no PropertyChanged.
    /// </summary>
    public void DeleteItem(ItemType position)
    {
        if (ItemTypeExtensions.EquipPosition(position) is not { } pos)
        {
            return;
        }
        Equipment[pos] = null;
    }

    public virtual double getClassBonusFactor()
    {
        // getSkills applies this to the item total before adding the skill base, so 100 item
        // points become 111.
        return GetClass() is ClassType.WarMage or ClassType.Berserker
            ? 1.11
            : 1;
    }

    /// <summary>
    /// Sums the skill's item stat, every item's epic value and each matching gem, with weapon gems
    /// multiplied by getWeaponGemFactor. It then scales by the class factor and adds the base
    /// value. With 100 from items, factor 1, base 50, potion 0.25 and pet 0.1: value 150, potion
    /// round(37.5) = 38, pet floor(18.8) = 18, result 206.
    /// </summary>
    private long getSkills(Skilltype sk,
                           GemType gt,
                           double PotionFactor = 0,
                           double PetFactor = 0)
    {
        double value = 0;
        foreach (var item in getItems())
        {
            value += sk switch
            {
                Skilltype.Strength => item.Strength,
                Skilltype.Dexterity => item.Dexterity,
                Skilltype.Intelligence => item.Intelligence,
                Skilltype.Endurance => item.Stamina,
                Skilltype.Luck => item.Luck,
                _ => 0
            };
            // EpicValue is added for whichever skill is requested.
            value += item.EpicValue;
            if (item.Gem != null && (item.Gem.GemType == gt || item.Gem.GemType == GemType.All))
            {
                value += item.Position == ItemType.Weapon
                    ? item.Gem.Value * getWeaponGemFactor()
                    : item.Gem.Value;
            }
        }

        value *= getClassBonusFactor();
        value += Skills?.getSkillList(false)[sk]?.BaseValue ?? 0;
        // The potion bonus rounds halves away from zero; the pet bonus applies to value plus the
        // potion bonus and rounds down.
        var potionBonus = (long)Math.Round(value * PotionFactor, MidpointRounding.AwayFromZero);
        var petBonus = (long)Math.Floor((value + potionBonus) * PetFactor);
        // Every stat read stores its boni here, so Skills reflects the factors of the most recent
        // call.
        Skills!.changeCalcedBoni(sk, potionBonus + (long)value, petBonus);
        // The fractional part of value is dropped here.
        return (long)value + potionBonus + petBonus;
    }

    public virtual long getLife()
    {
        return getLife(0, 0);
    }

    public IEnumerable<Item> getItems()
    {
        return Equipment.Values.Where(a => a is not null).Select(a => a!);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not EquippableFighter)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        var other = (EquippableFighter)obj;

        // Compares computed stats and the name, not the items; each getter call recomputes and
        // rewrites the Skills boni on both fighters.
        return (getLevel() == other.getLevel()
             && getPortalDamageModifier() == other.getPortalDamageModifier()
             && getLevel() == other.getLevel()
             && getPortalDamageModifier() == other.getPortalDamageModifier()
             && getLife() == other.getLife()
             && getMaxDamage() == other.getMaxDamage()
             && getStrength() == other.getStrength()
             && getIntelligence() == other.getIntelligence()
             && getDexterity() == other.getDexterity()
             && getStamina() == other.getStamina()
             && getLuck() == other.getLuck()
             && getArmor() == other.getArmor()
             && getAverageWeaponDamage() == other.getAverageWeaponDamage()
             && ((IFighter)this).GetEnchantments() == ((IFighter)other).GetEnchantments()
             && getName() == other.getName());
    }

    public override int GetHashCode()
    {
        // Keeps only the low 32 bits of the 64-bit hash.
        return (int)Get64HashCode();
    }

    #endregion
}
