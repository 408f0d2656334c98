/*
 * Maps each ClassType to a fixed ClassConfiguration of multipliers and a main attribute. The map
 * is built once into a private dictionary when the class's static state initializes. Callers read
 * it as Config[classType]: the indexer on the empty ConfigIndex struct forwards to Get, which
 * looks the class up and throws for any class that has no entry. Every lookup of the same class
 * returns the same shared instance, and because its properties are init-only, callers cannot
 * change its values through it.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;

/// <summary>
/// The class is static, so it is never instantiated, and Config is its only public member.
/// </summary>
public static class ClassConfigurationProvider
{
    /// <summary>
    /// This is the lookup behind the indexer. It uses TryGetValue, so a missing class produces an
    /// ArgumentException that names the class instead of a KeyNotFoundException.
    /// </summary>
    private static ClassConfiguration Get(ClassType classType)
    {
        // Here the name ClassConfiguration means the dictionary property declared below, not the
        // type. Simple-name lookup inside the class finds the member first, while type positions
        // such as new ClassConfiguration or the generic argument still name the type.
        if (!ClassConfiguration.TryGetValue(classType, out ClassConfiguration? configuration))
        {
            // This is reached for any ClassType value without an entry, including an integer cast
            // to ClassType that matches no listed class.
            throw new ArgumentException($"Configuration for class {classType} is not supported");
        }

        // The value is non-null here because TryGetValue succeeded. It is the single instance
        // stored in the dictionary, so every caller asking for the same class gets the same
        // object.
        return configuration;
    }

    /// <summary>
    /// This is filled once from GetClassConfiguration. A duplicate key there would make static
    /// initialization throw, and every later access would then fail with a
    /// TypeInitializationException.
    /// </summary>
    private static Dictionary<ClassType, ClassConfiguration> ClassConfiguration { get; } = GetClassConfiguration();

    /// <summary>
    /// Public entry point, indexed by class: <c>Config[classType]</c>.
    /// </summary>
    public static ConfigIndex Config => default;

    /// <summary>
    /// C# has no static indexers, so this field-less struct carries one. Every instance, including
    /// the default value returned by Config, behaves the same and needs no heap allocation.
    /// </summary>
    public readonly struct ConfigIndex
    {
        /// <summary>
        /// For example, Config[ClassType.Mage] calls Get(ClassType.Mage) and returns the entry
        /// whose MainAttribute is Intelligence and whose MaxArmorReduction is 0.1.
        /// </summary>
        public ClassConfiguration this[ClassType classType] => Get(classType);
    }
    
    /// <summary>
    /// Each call builds a fresh dictionary. The property initializer is its only caller, so only
    /// one table ever exists.
    /// </summary>
    private static Dictionary<ClassType, ClassConfiguration> GetClassConfiguration()
    {
        // Collection-initializer entries compile to Add calls, so each class may appear only once.
        // Integer literals such as ArmorMultiplier = 2 convert implicitly to double, while
        // WeaponGemMultiplier and WeaponAttributeMultiplier are int and accept only whole numbers.
        // DamageMultiplier = 1.0 / 3.0 is evaluated in double as about 0.3333, and 5.0 / 9.0 gives
        // about 0.5556. Thirteen classes are listed. The empty parentheses in new
        // ClassConfiguration() for DemonHunter make no difference to the result.
        return new Dictionary<ClassType, ClassConfiguration>
        {
            {
                ClassType.Warrior, new ClassConfiguration
                {
                    HealthMultiplier = 5.0,
                    WeaponMultiplier = 2.0,
                    WeaponGemMultiplier = 1,
                    WeaponAttributeMultiplier = 1,
                    ItemArmorMultiplier = 15.0,
                    MainAttribute = Skilltype.Strength,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.5,
                    DamageMultiplier = 1.0,
                }
            },
            {
                ClassType.Mage, new ClassConfiguration
                {
                    HealthMultiplier = 2.0,
                    WeaponMultiplier = 4.5,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 2,
                    ItemArmorMultiplier = 3.0,
                    MainAttribute = Skilltype.Intelligence,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.1,
                    DamageMultiplier = 1.0,
                }
            },
            {
                ClassType.Scout, new ClassConfiguration
                {
                    HealthMultiplier = 4.0,
                    WeaponMultiplier = 2.5,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 2,
                    ItemArmorMultiplier = 7.5,
                    MainAttribute = Skilltype.Dexterity,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.25,
                    DamageMultiplier = 1.0,
                }
            },
            {
                ClassType.Assassin, new ClassConfiguration
                {
                    HealthMultiplier = 4.0,
                    WeaponMultiplier = 2.0,
                    WeaponGemMultiplier = 1,
                    WeaponAttributeMultiplier = 1,
                    ItemArmorMultiplier = 7.5,
                    MainAttribute = Skilltype.Dexterity,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.25,
                    DamageMultiplier = 0.625,
                }
            },
            {
                ClassType.BattleMage, new ClassConfiguration
                {
                    HealthMultiplier = 5.0,
                    WeaponMultiplier = 2.0,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 1,
                    ItemArmorMultiplier = 3.0,
                    MainAttribute = Skilltype.Strength,
                    ItemBonusMultiplier = 1.11,
                    ArmorMultiplier = 5.0,
                    MaxArmorReduction = 0.5,
                    DamageMultiplier = 1.0,
                }
            },
            {
                ClassType.Berserker, new ClassConfiguration
                {
                    HealthMultiplier = 4.0,
                    WeaponMultiplier = 2.0,
                    WeaponGemMultiplier = 1,
                    WeaponAttributeMultiplier = 1,
                    ItemArmorMultiplier = 15.0,
                    MainAttribute = Skilltype.Strength,
                    ItemBonusMultiplier = 1.1,
                    ArmorMultiplier = 0.5,
                    MaxArmorReduction = 0.25,
                    DamageMultiplier = 1.25,
                }
            },
            {
                ClassType.Druid, new ClassConfiguration
                {
                    HealthMultiplier = 5.0,
                    WeaponMultiplier = 4.5,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 2,
                    ItemArmorMultiplier = 7.5,
                    MainAttribute = Skilltype.Intelligence,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.25,
                    DamageMultiplier = 1.0 / 3.0,
                }
            },
            {
                ClassType.DemonHunter, new ClassConfiguration()
                {
                    HealthMultiplier = 4.0,
                    WeaponMultiplier = 2.5,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 2,
                    ItemArmorMultiplier = 15.0,
                    MainAttribute = Skilltype.Dexterity,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.5,
                    DamageMultiplier = 1.0,
                }
            },
            {
                ClassType.Bard, new ClassConfiguration
                {
                    HealthMultiplier = 2.0,
                    WeaponMultiplier = 4.5,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 2,
                    ItemArmorMultiplier = 7.5,
                    MainAttribute = Skilltype.Intelligence,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 2,
                    MaxArmorReduction = 0.5,
                    DamageMultiplier = 1.125,
                }
            },
            {
                ClassType.Necromancer, new ClassConfiguration
                {
                    HealthMultiplier = 4.0,
                    WeaponMultiplier = 4.5,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 2,
                    ItemArmorMultiplier = 3.0,
                    MainAttribute = Skilltype.Intelligence,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 2.0,
                    MaxArmorReduction = 0.2,
                    DamageMultiplier = 5.0 / 9.0,
                }
            },
            {
                ClassType.Paladin, new ClassConfiguration
                {
                    HealthMultiplier = 6.0,
                    WeaponMultiplier = 2.0,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 1,
                    ItemArmorMultiplier = 15.0,
                    MainAttribute = Skilltype.Strength,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.45,
                    DamageMultiplier = 0.833,
                }
            },
            {
                ClassType.PlagueDoctor, new ClassConfiguration
                {
                    HealthMultiplier = 4.0,
                    WeaponMultiplier = 2,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 1,
                    ItemArmorMultiplier = 3.0,
                    MainAttribute = Skilltype.Dexterity,
                    ItemBonusMultiplier = 1.11,
                    ArmorMultiplier = 2,
                    MaxArmorReduction = 0.2,
                    DamageMultiplier = 1.25,
                }
            },
            {
                ClassType.BloodWeaver, new ClassConfiguration
                {
                    HealthMultiplier = 5.0,
                    WeaponMultiplier = 2.0,
                    WeaponGemMultiplier = 2,
                    WeaponAttributeMultiplier = 1,
                    ItemArmorMultiplier = 15.0,
                    MainAttribute = Skilltype.Strength,
                    ItemBonusMultiplier = 1.0,
                    ArmorMultiplier = 1.0,
                    MaxArmorReduction = 0.25,
                    DamageMultiplier = 1.0,
                }
            },
        };
    }
}
