/*
 * Builds fightable monsters, either from explicit stats or parsed from a JSON node. ParseJson
 * reads stats with defaults, derives armor from class configuration when none is given, maps rune
 * data into DungeonMonsterRuneBonuses, and resolves a display name before calling the constructor.
 * The constructor copies the rune damage onto the weapons and the resistances onto the monster.
 * DungeonMirrorMonster holds placeholder stats until InitDungeonMirrorMonster copies an account's
 * stats onto it. PetDungeonMonster derives its armor, weapon damage and index from class
 * configuration and element in its Create factory.
 */
using System.Text.Json.Nodes;
using TorleLix.Properties;

namespace TorleLix.Common;

public class Monster : IFightable
{
    /// <summary>
    /// Defaults to double damage on crits; DungeonMirrorMonster replaces it with the account's
    /// multiplier.
    /// </summary>
    public double CritMultiplier { get; set; } = 2.0;

    public Monster(ClassType @class, int level, long strength, long dexterity, long intelligence, long constitution,
        long luck, long health, int minWeaponDmg, int maxWeaponDmg, int armor, string name, DungeonMonsterRuneBonuses? dungeonRuneBonuses = null)
    {
        Class = @class;
        Level = level;
        Strength = strength;
        Dexterity = dexterity;
        Intelligence = intelligence;
        Constitution = constitution;
        Luck = luck;
        Health = health;

        // A null argument becomes an empty bonus object, so the resistances and weapon rune fields
        // below take that object's default values.
        dungeonRuneBonuses ??= new DungeonMonsterRuneBonuses();
        ColdResistance = dungeonRuneBonuses.ColdResistance;
        FireResistance = dungeonRuneBonuses.FireResistance;
        LightningResistance = dungeonRuneBonuses.LightningResistance;

        FirstWeapon = new RawWeapon()
        {
            MinDmg = minWeaponDmg, MaxDmg = maxWeaponDmg, RuneType = dungeonRuneBonuses.DamageRuneType,
            RuneValue = dungeonRuneBonuses.DamageBonus
        };
        // Only assassins get a second weapon, built with the same damage and rune as the first;
        // every other class leaves SecondWeapon null.
        if (Class == ClassType.Assassin)
        {
            SecondWeapon = new RawWeapon()
            {
                MinDmg = minWeaponDmg, MaxDmg = maxWeaponDmg, RuneType = dungeonRuneBonuses.DamageRuneType,
                RuneValue = dungeonRuneBonuses.DamageBonus
            };
        }
        Armor = armor;
        Name = name;
    }
    
    /// <summary>
    /// The returned monster holds placeholder stats until InitDungeonMirrorMonster is called on it.
    /// </summary>
    public static DungeonMirrorMonster MirrorMonster() => new();
    public static Monster ParseJson(JsonNode rawMonster, DungeonType? dungeon)
    {

        var maxWeaponDmg = rawMonster.Get("max_dmg", 0);
        var minWeaponDmg = rawMonster.Get("min_dmg", 0);
        var level = rawMonster.Get("level", 0);
        var entityClass = rawMonster.Get("class", ClassType.Warrior);
        var armor = rawMonster.Get("armor", 0);
        // A missing or zero armor value is derived from level and class configuration, truncated
        // to int, then scaled by dungeon. With level 100, MaxArmorReduction 0.5 and
        // ArmorMultiplier 10 it is 500: 750 in the Tower and 250 in the Tavern, which halves with
        // integer division.
        if (armor == 0)
        {
            var constant = ClassConfigurationProvider.Config[entityClass];
            armor = (int)(level * constant.MaxArmorReduction * 100 / constant.ArmorMultiplier);
            armor = dungeon switch
            {
                DungeonType.Tower => (int)(armor * 1.5),
                DungeonType.Tavern_of_the_Dark_Doppelgangers => armor / 2,
                _ => armor
            };

        }

        DungeonMonsterRuneBonuses? monsterRuneBonuses = null;
        var rawMonsterRune = rawMonster["runes"];
        // Without a runes node the bonuses stay null, and the constructor falls back to an empty
        // bonus object.
        if (rawMonsterRune != null)
        {
            var monsterRuneType = rawMonsterRune.Get("type", 0);
            // Only the type codes 40, 41 and 42 map to a damage rune; any other code, including
            // the default 0, gives RuneType.None.
            var dungeonRuneType = monsterRuneType switch
            {
                40 => RuneType.FireDamage,
                41 => RuneType.ColdDamage,
                42 => RuneType.LightningDamage,
                _ => RuneType.None
            };
            var dungeonRuneValue = rawMonsterRune.Get("damage", 0);
            // The entries are read in the order fire, cold, lightning; a missing array or entry
            // gives 0.
            var resArray = rawMonsterRune.Get<JsonArray>("res", null);
            monsterRuneBonuses = new DungeonMonsterRuneBonuses()
            {
                DamageRuneType = dungeonRuneType,
                DamageBonus = dungeonRuneValue,
                FireResistance = resArray.ElementAtOrDefault(0)?.GetValue<int>() ?? 0,
                ColdResistance = resArray.ElementAtOrDefault(1)?.GetValue<int>() ?? 0,
                LightningResistance = resArray.ElementAtOrDefault(2)?.GetValue<int>() ?? 0,
            };
        }

        var monsterName = rawMonster.Get<string>("name", null);
        // The raw name is used as a resource key. If no text is found, its underscores become
        // spaces, and an empty result falls back to a fixed name.
        var localMonsterName = Resources.ResourceManager.GetString(monsterName);
        if (string.IsNullOrEmpty(localMonsterName))
        {
            localMonsterName = monsterName.Replace("_", " ");
        }
        if (string.IsNullOrEmpty(localMonsterName))
        {
            localMonsterName = "Dungeon Monster";
        }
        // The JSON key life supplies Health; any stat that is absent defaults to 0.
        return new Monster(entityClass, level,
            strength: rawMonster.Get("strength", 0L),
            dexterity: rawMonster.Get("dexterity", 0L),
            intelligence: rawMonster.Get("intelligence", 0L),
            constitution: rawMonster.Get("constitution", 0L),
            luck: rawMonster.Get("luck", 0L),
            health: rawMonster.Get("life", 0L),
            minWeaponDmg,
            maxWeaponDmg,
            armor,
            name: localMonsterName,
            monsterRuneBonuses
        );
    }

    public string Name { get; set; }
    public ClassType Class { get; set; }
    public int Level { get; set; }
    public long Strength { get; set; }
    public long Dexterity { get; set; }
    public long Intelligence { get; set; }
    public long Constitution { get; set; }
    public long Luck { get; set; }
    public long Health { get; set; }
    public int Armor { get; set; }
    public RawWeapon FirstWeapon { get; set; }
    public RawWeapon? SecondWeapon { get; set; }
    public int Reaction { get; set; }
    public int LightningResistance { get; set; }
    public int FireResistance { get; set; }
    public int ColdResistance { get; set; }
    public double GuildPortal => 0;
    public bool IsCompanion => false;
    public int Gladiator => 0;
}

public class DungeonMirrorMonster : Monster
{
    /// <summary>
    /// Placeholder stats for a level 1 mage with 100 health.
    /// </summary>
    public DungeonMirrorMonster() : base(ClassType.Mage, 1, 1, 1, 1, 1, 1, 100, 1, 1, 0, "Mirror Monster", null)
        {}
    
    /// <summary>
    /// Copies an account's fighting stats onto this monster; the class stays Mage as set by the
    /// constructor.
    /// </summary>
    public void InitDungeonMirrorMonster(Account acc, bool isShadow)
    {
        Strength = acc.Strength;
        Dexterity = acc.Dexterity;
        Intelligence = acc.Intelligence;
        // A shadow mirror gets four times the account's constitution and level 350; otherwise
        // constitution is copied as is and level is 195.
        Constitution = isShadow ? acc.Constitution * 4 : acc.Constitution;
        Luck = acc.Luck;
        Level = isShadow ? 350 : 195;
        // Health is computed from the constitution and level just assigned, so this line must stay
        // after them.
        Health = FightSimulator.GetHealth(Class, Constitution, Level, 0, 0, false, false);
        Armor = acc.Armor;
        FirstWeapon = acc.FirstWeapon;
        SecondWeapon = acc.SecondWeapon;
        LightningResistance = acc.LightningResistance;
        FireResistance = acc.FireResistance;
        ColdResistance = acc.ColdResistance;
        Reaction = acc.Reaction;
        // Each Gladiator point takes 0.11 off the account's multiplier, so 2.0 with Gladiator 5
        // gives 1.45.
        CritMultiplier = acc.CritMultiplier - acc.Gladiator * 0.11;

    }
}

public class PetDungeonMonster : Monster
{
    public int DungeonLevel { get; init; }

    public PetClass Element { get; init; }

    public int Index { get; init; }

    private PetDungeonMonster(ClassType @class, int level, long strength, long dexterity, long intelligence, long constitution,
        long luck, long health, int minWeaponDmg, int maxWeaponDmg, int armor, int dungeonLevel, PetClass element, int index, string name) : 
        base(@class, level, strength, dexterity, intelligence, constitution, luck, health, minWeaponDmg, maxWeaponDmg,
        armor, name, null)
    {
        DungeonLevel = dungeonLevel;
        Element = element;
        Index = index;
    }

    /// <summary>
    /// This is the only way to build this type, because its constructor is private. Armor uses the
    /// same class formula as ParseJson but without dungeon scaling, and both weapon bounds equal
    /// (level + 1) times WeaponMultiplier, truncated.
    /// </summary>
    public static PetDungeonMonster Create(ClassType @class, int level, long strength, long dexterity, long intelligence, long constitution,
        long luck, long health, int dungeonLevel, PetClass element, string name)
    {
        var constant = ClassConfigurationProvider.Config[@class];
        var armor = (int)(level * constant.MaxArmorReduction * 100 / constant.ArmorMultiplier);
        var weaponDmg = (int)((level + 1) * constant.WeaponMultiplier);
        // The index groups 20 dungeon levels per element, so element value 2 at dungeonLevel 4
        // gives 1 * 20 + 4 + 1 = 25.
        var index = ((int)element - 1) * 20 + dungeonLevel + 1;
        
        return new PetDungeonMonster(@class, level, strength, dexterity, intelligence, constitution,
            luck, health, weaponDmg, weaponDmg, armor, dungeonLevel, element, index, name);
    }
}
