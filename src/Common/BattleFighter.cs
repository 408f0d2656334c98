/*
 * Builds compact fighter snapshots for fight simulation from either a monster or an upgradeable
 * fighter, folding equipment, runes and enchantments into a single EquipmentEffects object, and
 * groups them into teams and per-fight details. BattleFighter keeps fixed stats next to mutable
 * fight state (CurrentHp, ClassEffect), and Reset on a fighter or a BattleTeam restores that state
 * so the same objects can be reused for another simulated fight. Most types here override Equals
 * and GetHashCode over their stat and state fields, so two fight states with the same values
 * compare and hash equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace TorleLix.Common
{
    /// <summary>
    /// Helper object to store the minimum information required for simulating a fight.
    /// Can be constructed from a Monster or UpgradeableFighter object.
    /// </summary>
    public sealed class BattleFighter
    {
        /// <summary>
        /// Monster runes are optional: without them the monster gets no elemental attack bonus and
        /// an empty resistance map. Monsters never get an offhand, a shield, enchantment flags or a
        /// portal bonus, and GladiatorLvl stays 0.
        /// </summary>
        public BattleFighter(Monster monster)
        {
            Name = monster.Name;

            (Element elem, int dmg)? monsterAtkBonus = null;
            EnumMap<Element, int> monsterResistences = new EnumMap<Element, int>();
            if (monster.Runes is { } runes)
            {
                monsterAtkBonus = (runes.DamageType, runes.Damage);
                monsterResistences = runes.Resistences;
            }

            IsCompanion = false;
            Level = monster.Level;
            Class = monster.ClassType;
            // Attributes come from the monster's skill totals, but MaxHp is taken straight from
            // its Life rather than computed from those attributes.
            Attributes = monster.Skills.getTotalSkills();
            MaxHp = monster.Life;
            CurrentHp = MaxHp;
            Equip = new EquipmentEffects()
            {
                ElementRes = monsterResistences,
                Weapon = new SimWeapon()
                {
                    MinDmg = (int)monster.MinDamage,
                    MaxDmg = (int)monster.MaxDamage,
                    RuneAtkBonus = monsterAtkBonus,
                },
                Offhand = null,
                ReactionBoost = false,
                ExtraCritDmg = false,
                Armor = monster.Armor
            };
            // A multiplier of 1 means no portal damage bonus.
            PortalDmgBonus = 1D;
            ClassEffect = null;
        }

        /// <summary>
        /// Starts from zero armor, no weapons and an empty resistance map, then folds each
        /// equipment slot into Equip. Armor and resistances add up over all items, while weapon
        /// data comes only from the Weapon and Shield slots.
        /// </summary>
        public BattleFighter(UpgradeableFighter fighter)
        {
            Name = fighter.Name;
            Attributes = fighter.TotalAttributes();
            // HitPoints receives the already totalled attributes, so Attributes must be assigned
            // before this line.
            MaxHp = fighter.HitPoints(Attributes);
            CurrentHp = MaxHp;
            GladiatorLvl = fighter.GladiatorLvl;
            Equip = new EquipmentEffects()
            {
                ElementRes = new EnumMap<Element, int>(),
            };
            foreach (var (itemPath, item) in fighter.Equipment)
            {
                // gather fake unarmed stats
                if (item == null)
                {
                    int min;
                    int max;
                    // An empty Weapon slot gets computed unarmed damage, and an empty Shield slot
                    // becomes an unarmed offhand only for Assassins. Any other empty slot
                    // contributes nothing. Both continue statements skip the item handling below,
                    // which would otherwise dereference the null item.
                    switch (itemPath)
                    {
                        case ItemEquipPos.Weapon:
                            (min, max) = CalcUnarmedBaseDmg(itemPath, fighter.Level, fighter.Class);
                            Equip.Weapon = new SimWeapon()
                            {
                                MinDmg = min,
                                MaxDmg = max,
                            };
                            break;

                        case ItemEquipPos.Shield:
                            if (fighter.Class == ClassType.Assassin)
                            {
                                (min, max) = CalcUnarmedBaseDmg(itemPath, fighter.Level, fighter.Class);
                                Equip.Offhand = new SimWeapon()
                                {
                                    MinDmg = min,
                                    MaxDmg = max,
                                };
                            }

                            break;

                        default:
                            continue;
                    }

                    continue;
                }

                // Armor from every equipped item adds up, weapons and shields included.
                Equip.Armor += item.Armor;

                // Only these two enchantments affect the simulation; any other enchantment is
                // ignored here.
                switch (item.Enchantment)
                {
                    case Enchantment.SwordOfVengeance:
                        Equip.ExtraCritDmg = true;
                        break;

                    case Enchantment.ShadowOfTheCowboy:
                        Equip.ReactionBoost = true;
                        break;
                }

                (Element elem, int dmg)? runeAtkBonus = null; // temp variable, is transferred to a permanent store if relevant

                // Resistance runes count in any slot. A damage rune only takes effect if this item
                // is a weapon in the Weapon or Shield slot; otherwise runeAtkBonus is dropped at
                // the end of the iteration.
                if (item.Rune is { } rune)
                {
                    switch (rune.RuneType)
                    {
                        case RuneType.FireResistance:
                            addToEnumMap(Element.Fire);

                            // The local function captures rune, so it adds the current item's rune
                            // value to the given element.
                            void addToEnumMap(Element element)
                            {
                                Equip.ElementRes[element] += rune.Value;
                            }

                            break;

                        case RuneType.ColdResistence:
                            addToEnumMap(Element.Cold);
                            break;

                        case RuneType.LightningResistance:
                            addToEnumMap(Element.Lightning);
                            break;

                        case RuneType.TotalResistence:
                            // Adds the rune value to every Element value, so a value of 5 raises
                            // each element's resistance by 5.
                            foreach (var element in Enum.GetValues<Element>())
                            {
                                Equip.ElementRes[element] += rune.Value;
                            }

                            break;

                        case RuneType.FireDamage:
                            runeAtkBonus = (Element.Fire, rune.Value);
                            break;

                        case RuneType.ColdDamage:
                            runeAtkBonus = (Element.Cold, rune.Value);
                            break;

                        case RuneType.LightningDamage:
                            runeAtkBonus = (Element.Lightning, rune.Value);
                            break;
                    }
                }

                // A weapon in the Shield slot becomes the offhand. A weapon in any other slot only
                // contributes armor, enchantment and resistances.
                if (item is Weapon { } wea)
                {
                    switch (itemPath)
                    {
                        case ItemEquipPos.Weapon:
                            Equip.Weapon = new SimWeapon
                            {
                                MinDmg = wea.MinDmg,
                                MaxDmg = wea.MaxDmg,
                                RuneAtkBonus = runeAtkBonus,
                            };
                            break;

                        case ItemEquipPos.Shield:
                            Equip.Offhand = new SimWeapon
                            {
                                MinDmg = wea.MinDmg,
                                MaxDmg = wea.MaxDmg,
                                RuneAtkBonus = runeAtkBonus,
                            };
                            break;
                    }
                }
                else if (item is Shield)
                {
                    // A real shield only sets the flag; it does not create an offhand weapon.
                    Equip.HasShield = true;
                }
            }
            // Converts the percentage into a multiplier: a bonus of 25 gives 1.25.
            PortalDmgBonus = 1D + (fighter.PortalDamageBonus / 100D);
            IsCompanion = fighter.IsCompanion;
            Class = fighter.Class;
            Level = fighter.Level;
        }

        public string Name { get; set; }

        public bool IsCompanion { get; set; }

        public int Level { get; set; }

        public ClassType Class { get; set; }

        public Dictionary<Skilltype, long> Attributes { get; set; }

        public long MaxHp { get; set; }

        /// <summary>
        /// Lowered during a simulation and restored to MaxHp by Reset.
        /// </summary>
        public long CurrentHp { get; set; }

        public EquipmentEffects Equip { get; set; }

        /// <summary>
        /// A public field, unlike the other members; it stays 0 for fighters built from a monster.
        /// </summary>
        public int GladiatorLvl;

        public double PortalDmgBonus { get; set; }

        /// <summary>
        /// Per-fight class state: it stays null until the simulation sets one, and Reset clears it.
        /// </summary>
        public ClassEffect? ClassEffect { get; set; }

        public override string ToString() => $"{Name} - ({CurrentHp}/{MaxHp})";

        /// <summary>
        /// Name is the only member left out, so two fighters with identical stats but different
        /// names are equal. The scalar fields are checked first and the attribute dictionary last.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is BattleFighter other &&
                IsCompanion == other.IsCompanion &&
                Level == other.Level &&
                Class == other.Class &&
                PortalDmgBonus.Equals(other.PortalDmgBonus) &&
                MaxHp == other.MaxHp &&
                CurrentHp == other.CurrentHp &&
                Equals(ClassEffect, other.ClassEffect) &&
                GladiatorLvl == other.GladiatorLvl &&
                Equals(Equip, other.Equip))
            {
                return DictionaryUtils.DictionaryEquals(Attributes, other.Attributes);
            }

            return false;
        }

        /// <summary>
        /// Hashes the same members that Equals compares, so equal fighters produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(IsCompanion);
            hash.Add(Level);
            hash.Add(Class);
            hash.Add(PortalDmgBonus);
            hash.Add(MaxHp);
            hash.Add(CurrentHp);
            hash.Add(ClassEffect);
            hash.Add(GladiatorLvl);
            hash.Add(Equip);
            DictionaryUtils.AddDictionaryToHash(Attributes, ref hash);
            return hash.ToHashCode();
        }

        /// <summary>
        /// Up to level 10 the result is always 1–2. Above that, raw damage is (level − 9) times a
        /// slot/class multiplier times the class weapon multiplier. Min and max are 2/3 and 4/3 of
        /// the raw value, truncated and floored at 1 and 2. Example with a weapon multiplier of 2,
        /// a non-Assassin at level 20: 11 × 0.7 × 2 = 15.4, giving min 10 and max 20.
        /// </summary>
        private static (int, int) CalcUnarmedBaseDmg(ItemEquipPos slot, int level, ClassType ct)
        {
            if (level <= 10)
            {
                return (1, 2);
            }

            var powerLevel = level - 9;
            // Assassins use 1.25 in the weapon slot and 0.875 in the offhand slot; every other
            // class uses 0.7.
            var multiplierLeft = slot switch
            {
                _ when ct == ClassType.Assassin && slot == ItemEquipPos.Weapon => 1.25,
                _ when ct == ClassType.Assassin => 0.875,
                _ => 0.7,
            };

            var rawDmg = powerLevel * multiplierLeft * ct.WeaponMultiplier();
            var minDmg = Math.Max(Math.Truncate(rawDmg * 2 / 3), 1);
            var maxDmg = Math.Max(Math.Truncate(rawDmg * 4 / 3), 2);
            return ((int, int))(minDmg, maxDmg);
        }

        /// <summary>
        /// Resets only per-fight state. Stats and equipment are untouched, so the fighter can enter
        /// a fresh simulation.
        /// </summary>
        public void Reset()
        {
            ClassEffect = null;
            CurrentHp = MaxHp;
        }
    }

    /// <summary>
    /// A class effect.  The abstract parent is used to support easy embed and move logic.
    /// </summary>
    public abstract class ClassEffect
    {
        /// <summary>
        /// Returns the swoop count for a druid effect and 0 for any other effect type, so callers
        /// need no cast.
        /// </summary>
        public int DruidSwoops()
        {
            return (this as DruidClassEffect)?.Swoops ?? 0;
        }
    }

    internal sealed class DruidClassEffect : ClassEffect
    {
        public bool Bear;
        public int Swoops;

        /// <summary>
        /// Only another druid effect can be equal; effects of different types never compare equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is DruidClassEffect other &&
                   Bear == other.Bear &&
                   Swoops == other.Swoops;
        }

        public override int GetHashCode() => HashCode.Combine(Bear, Swoops);
    }

    internal sealed class BardClassEffect : ClassEffect
    {
        public HarpQuality Quality;
        public int Remaining;

        public override bool Equals(object? obj)
        {
            return obj is BardClassEffect other &&
                   Quality == other.Quality &&
                   Remaining == other.Remaining;
        }

        public override int GetHashCode() => HashCode.Combine(Quality, Remaining);
    }

    internal sealed class NecromancerClassEffect : ClassEffect
    {
        public int Remaining;
        public int Revived;
        public Minion Typ;

        public override bool Equals(object? obj)
        {
            return obj is NecromancerClassEffect other &&
                   Typ == other.Typ &&
                   Revived == other.Revived &&
                   Remaining == other.Remaining;
        }

        public override int GetHashCode() => HashCode.Combine(Typ, Revived, Remaining);
    }

    internal sealed class WarMageClassEffect : ClassEffect
    {
    }

    internal sealed class DemonHunterClassEffect : ClassEffect
    {
        public int Revived;

        public override bool Equals(object? obj)
        {
            return obj is DemonHunterClassEffect other && Revived == other.Revived;
        }

        public override int GetHashCode() => Revived;
    }

    /// <summary>
    /// As a record, SimWeapon gets generated value equality and hashing over its fields.
    /// EquipmentEffects relies on this when it compares weapons with ==.
    /// </summary>
    public sealed record SimWeapon
    {
        public int MaxDmg;
        public int MinDmg;
        /// <summary>
        /// Null when the weapon carries no damage rune.
        /// </summary>
        public (Element elem, int dmg)? RuneAtkBonus;
    }

    public sealed class EquipmentEffects
    {
        public bool HasShield;

        public SimWeapon? Offhand;

        public SimWeapon? Weapon;

        public bool ReactionBoost { get; set; }

        public bool ExtraCritDmg { get; set; }

        public int Armor { get; set; }

        /// <summary>
        /// Weapon and Offhand use record equality, which also treats two nulls as equal.
        /// Resistances are compared value by value for Lightning, Fire and Cold, not by map
        /// identity.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is EquipmentEffects other &&
                   Weapon == other.Weapon &&
                   Offhand == other.Offhand &&
                   HasShield == other.HasShield &&
                   ReactionBoost == other.ReactionBoost &&
                   ExtraCritDmg == other.ExtraCritDmg &&
                   Armor == other.Armor &&
                   ElementRes[Element.Lightning] == other.ElementRes[Element.Lightning] &&
                   ElementRes[Element.Fire] == other.ElementRes[Element.Fire] &&
                   ElementRes[Element.Cold] == other.ElementRes[Element.Cold];
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(Weapon);
            hash.Add(Offhand);
            hash.Add(ReactionBoost);
            hash.Add(ExtraCritDmg);
            hash.Add(Armor);
            hash.Add(ElementRes[Element.Lightning]);
            hash.Add(ElementRes[Element.Fire]);
            hash.Add(ElementRes[Element.Cold]);
            hash.Add(HasShield);
            return hash.ToHashCode();
        }
        /// <summary>
        /// Starts as an empty map, so resistance runes can be added without a null check.
        /// </summary>
        public EnumMap<Element, int> ElementRes { get; set; }= new EnumMap<Element, int>();
    }

    public sealed class BattleTeam
    {
        /// <summary>
        /// Current treats any value at or beyond Fighters.Count as a team with no fighter left.
        /// </summary>
        public int CurrentFighterPos;

        public List<BattleFighter> Fighters;

        /// <summary>
        /// A params collection, so fighters can be passed as separate arguments or as one list. A
        /// passed list is stored as is, not copied.
        /// </summary>
        public BattleTeam(params List<BattleFighter> fighters)
        {
            Fighters = fighters;
        }

        /// <summary>
        /// The hash depends on order: the same fighters in a different order hash differently,
        /// which matches the position-wise Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(CurrentFighterPos);
            foreach (var fighter in Fighters)
            {
                hash.Add(fighter);
            }

            return hash.ToHashCode();
        }

        public override bool Equals(object? obj)
        {
            if (obj is BattleTeam other &&
                CurrentFighterPos == other.CurrentFighterPos &&
                Fighters.Count == other.Fighters.Count)
            {
                // Pairs each fighter with its index and compares it with the fighter at the same
                // index in the other team. Object.Equals handles null entries before calling
                // BattleFighter.Equals.
                return Fighters.Select((a, pos) => (a, pos)).All(a =>
                    Object.Equals(other.Fighters[a.pos], a.Item1));
            }

            return false;
        }

        /// <summary>
        /// Returns null once the position has run past the last fighter, which also covers an empty
        /// team.
        /// </summary>
        public (BattleFighter fighter, int pos)? Current()
        {
            if (CurrentFighterPos >= Fighters.Count)
            {
                return null;
            }

            return (Fighters[CurrentFighterPos], CurrentFighterPos);
        }

        /// <summary>
        /// Goes back to the first fighter and restores each fighter's HP and class effect.
        /// </summary>
        public void Reset()
        {
            CurrentFighterPos = 0;
            foreach (var fighter in Fighters)
            {
                fighter.Reset();
            }
        }
    }

    public sealed class FightDetails
    {
        /// <summary>
        /// Index of the active fighter on each side.
        /// </summary>
        public EnumMap<BattleSide, int> FighterPos;
        public int RageLvl;
        public int SideSwaps;
        public BattleSide Started;

        /// <summary>
        /// RageLvl and SideSwaps start at 0.
        /// </summary>
        public FightDetails(int left, int right, BattleSide started)
        {
            FighterPos = new EnumMap<BattleSide, int>()
            {
                [BattleSide.Left] = left,
                [BattleSide.Right] = right,
            };
            Started = started;
        }

        public override bool Equals(object? obj)
        {
            return obj is FightDetails other &&
                   FighterPos[BattleSide.Left] == other.FighterPos[BattleSide.Left] &&
                   FighterPos[BattleSide.Right] == other.FighterPos[BattleSide.Right] &&
                   Started == other.Started &&
                   SideSwaps == other.SideSwaps &&
                   RageLvl == other.RageLvl;
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(FighterPos[BattleSide.Left]);
            hash.Add(FighterPos[BattleSide.Right]);
            hash.Add(Started);
            hash.Add(SideSwaps);
            hash.Add(RageLvl);
            return hash.ToHashCode();
        }
    }
}
