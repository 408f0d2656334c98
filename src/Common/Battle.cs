/*
 * Runs randomized fights between two teams of fighters and estimates how often the left team wins.
 * A battle is built either from an account, its optional companions and a monster, or from two
 * prepared fighters, and each side becomes a BattleTeam whose current fighter is chosen by
 * position. Simulate resets both teams and calls SimulateTurn until one side runs out of fighters.
 * Each turn resolves one attacker's class-specific strikes through attack, which computes damage
 * and hands it to DoDamage. CurrentFight carries the first attacker, rage and side swaps between
 * turns while the same two fighters face each other, and CalcWinrate stores its results in a
 * static LRU cache.
 */
using System.Collections.Concurrent;
using AdaptiveExpressions;

namespace TorleLix.Common;

public sealed class Battle
{
    /// Left side of the battle
    public BattleTeam Left;

    /// Right side of the battle
    public BattleTeam Right;

    /// <summary>
    /// Holds the turn state of the two fighters now facing each other. It is reused while both team
    /// positions stay the same, replaced as soon as either side advances, and set to null by Reset.
    /// </summary>
    public FightDetails? CurrentFight;

    /// <summary>
    /// The left team lists the player first, then the warrior, mage and scout companions in that
    /// order, each only when requested and present on the account. The monster always fights alone
    /// on the right.
    /// </summary>
    public Battle(Account player, Monster monster, bool withCompanions)
    {
        List<UpgradeableFighter> fighters = [new UpgradeableFighter(player)];
        if (withCompanions)
        {
            if (player.CompanionWarrior != null)
            {
                fighters.Add(new UpgradeableFighter(player.CompanionWarrior));
            }

            if (player.CompanionMage != null)
            {
                fighters.Add(new UpgradeableFighter(player.CompanionMage));
            }

            if (player.CompanionScout != null)
            {
                fighters.Add(new UpgradeableFighter(player.CompanionScout));
            }
        }

        // Fighters are converted in list order, so team positions follow player first, then
        // companions.
        Left = new BattleTeam(fighters.Select(static a => new BattleFighter(a)).ToList());
        Right = new BattleTeam([new BattleFighter(monster)]);
    }

    public Battle(BattleFighter player, BattleFighter other)
    {
        Left = new BattleTeam([player]);
        Right = new BattleTeam([other]);
    }

    /// <summary>
    /// Hash and equality cover both teams and CurrentFight, which matters because the battle itself
    /// is part of the cache key in CalcWinrate.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Left, Right, CurrentFight);

    public override bool Equals(object? obj)
    {
        return obj is Battle battle &&
               Equals(CurrentFight, battle.CurrentFight) &&
               Equals(Left, battle.Left) &&
               Equals(Right, battle.Right);
    }

    /// Simulates this battle and returns the victor
    public BattleSide Simulate()
    {
        // Clearing both teams and CurrentFight first lets the same battle be simulated again from
        // its starting state.
        Reset();
        // A single battle is capped at 1000 turns, and if neither team is exhausted by then the
        // left side is reported as the winner.
        for (var i = 0; i < 1000; i++)
        {
            var victor = SimulateTurn();
            if (victor != null)
            {
                return victor.Value;
            }
        }
        return BattleSide.Left;
    }

    /// Simulates this battle many times, gathering the win-rate. Caches the result
    public SimulationResult CalcWinrate(int maxSims = 10_000)
    {
        // The lookup here and the store below both run right after Reset, so the key is compared
        // in the battle's starting state rather than in whatever state an earlier run left.
        Reset();

        // The cache is static and shared by every battle, so each access takes its lock, while the
        // simulations themselves run outside it.
        lock (battleCache)
        {
            if (battleCache.TryGet((this, maxSims), out var cached))
            {
                return cached;
            }
        }

        var wins = 0;
        var total = 0;
        // z turns the standard error of the win rate into the half-width of a confidence interval.
        const double z = 1.645; // ~90% confidence
        while (total < maxSims)
        {
            total++;
            if (Simulate() == BattleSide.Left)
            {
                wins++;
            }

            var p = (double)wins / total;
            // The loop stops early once more than 4000 runs are done and z·sqrt(p(1−p)/n) is at
            // most 0.05. Since p(1−p) is at most 0.25, at n = 4001 the width is at most
            // 1.645·sqrt(0.25/4001) ≈ 0.013, so with a cap above 4000 the loop always ends after
            // 4001 runs.
            if (total > 4000 && z * Math.Sqrt(p * (1 - p) / total) <= 0.05)
            {
                break;
            }
        }

        Reset();
        // With a maxSims of zero or less the loop never runs, and 0/0 here yields NaN.
        var winRate = (double)wins / total;
        var result = new SimulationResult(winRate, wins, total);

        lock (battleCache)
        {
            // The key is the battle instance plus maxSims, so a later call hits the cache only
            // when Battle equality and hashing match.
            battleCache.Set((this, maxSims), result);
        }

        return result;
    }

    private void Reset()
    {
        Left.Reset();
        Right.Reset();
        CurrentFight = null;
    }

    /// Simulates a single turn. None if the battle isn't concluded
    public BattleSide? SimulateTurn()
    {
        // A side whose Current() returns no fighter has lost. Left is checked first, so if both
        // sides are empty, Right is reported as the winner.
        if (Left.Current() is not { Item1: { } left, Item2: var leftIdx })
        {
            return BattleSide.Right;
        }

        if (Right.Current() is not { Item1: { } right, Item2: var rightIdx })
        {
            return BattleSide.Left;
        }

        /// Clear fight details if we changed our enemy
        FightDetails startFight()
        {
            // A reaction boost on only one side gives that side the first attack. Otherwise,
            // including when both sides have one, a coin flip decides.
            var firstAttacker = (right.Equip.ReactionBoost, left.Equip.ReactionBoost) switch
            {
                (true, false) => BattleSide.Right,
                (false, true) => BattleSide.Left,
                _ => Random.Shared.NextDouble() > 0.5 ? BattleSide.Right : BattleSide.Left
            };
            return new FightDetails(leftIdx, rightIdx, firstAttacker);
        }

        FightDetails fight;
        // For the same pair of positions, SideSwaps is incremented and its parity alternates the
        // attacker each turn. A new pair gets a fresh FightDetails from startFight, which also
        // replaces the previous rage.
        if (CurrentFight is { } cf && cf.FighterPos[BattleSide.Left] == leftIdx && cf.FighterPos[BattleSide.Right] == rightIdx)
        {
            fight = cf;
            fight.SideSwaps++;
        }
        else
        {
            fight = startFight();
            CurrentFight = fight;
        }

        /// Get attack target and attacker based on fight details and turn count
        var attackingSide = fight.SideSwaps % 2 == 0 ? fight.Started : fight.Started == BattleSide.Left ? BattleSide.Right : BattleSide.Left;
        (var attacker, var defender) = attackingSide switch {
            BattleSide.Left => (left, right),
            BattleSide.Right => (right, left),
            var invalid => throw new InvalidOperationException($"Invalid battle side: {invalid}")
        };

        /// Let's simulate some battle. First compute the attacks of the attacker and then compute the defender's death
        switch (attacker.Class)
        {
            // Each class issues its strikes through attack, and any class not listed here throws.
            case ClassType.Warrior:
                attack(attacker, defender, AttackType.Weapon);
                break;
            // Assassins strike twice per turn, first with the weapon and then with the offhand.
            case ClassType.Assassin:
                attack(attacker, defender, AttackType.Weapon);
                attack(attacker, defender, AttackType.Offhand);
                break;
            case ClassType.Mage:
                attack(attacker, defender, AttackType.Weapon);
                break;
            case ClassType.Scout:
                // fallthrough
            case ClassType.DemonHunter:
                // fallthrough
            case ClassType.Paladin:
                // fallthrough
            case ClassType.PlagueDoctor:
                attack(attacker, defender, AttackType.Weapon);
                break;
            case ClassType.Berserker:
                // A berserker attacks up to 15 times. It stops when the defender dies, when the
                // defender is a mage, or on a coin flip, and each extra strike raises RageLvl on
                // top of the increment attack already makes.
                for (var j = 0; j < 15; j++)
                {
                    attack(attacker, defender, AttackType.Weapon);

                    if (defender.CurrentHp <= 0 || defender.Class == ClassType.Mage || Random.Shared.Next() % 2 == 0)
                    {
                        break;
                    }
                    fight.RageLvl++;
                }

                break;
            case ClassType.WarMage:
                // The opening hit happens only while the attacker's effect is not yet a
                // WarMageClassEffect, and the effect is set here. Against non-mages it deals
                // LifeMultiplier × 5% of max HP, capped at a third of max HP rounded up; for
                // example, with max HP 1000 and a multiplier of 10, 500 is capped to 334.
                if (attacker.ClassEffect is not WarMageClassEffect)
                {
                    attacker.ClassEffect = new WarMageClassEffect();
                    if (defender.Class != ClassType.Mage)
                    {
                        double maxHp = defender.MaxHp;
                        var dmg = defender.Class.LifeMultiplier() * maxHp * 0.05;
                        var dmg_score = Math.Min(dmg, Math.Ceiling(maxHp / 3));

                        // The fractional damage is truncated, and DoDamage ignores a result of
                        // zero.
                        DoDamage(attacker, defender, (int)dmg_score);
                    }
                }
                attack(attacker, defender, AttackType.Weapon);
                break;
            case ClassType.Druid:
                {
                    // Outside bear form, the swoop chance is 15% plus 5% per earlier swoop, capped
                    // at 50%; for example, 3 earlier swoops give 30%. The stored count stops at 7.
                    if (attacker.ClassEffect is not DruidClassEffect { Bear: true })
                    {
                        var swoops = attacker.ClassEffect?.DruidSwoops() ?? 0;
                        var swoopThanks = 0.15 + (swoops * 0.05);
                        if (defender.Class != ClassType.Mage && Random.Shared.NextDouble() <= Math.Min(swoopThanks, 0.5))
                        {
                            /// THANKS SWOOP
                            attacker.ClassEffect = new DruidClassEffect { Bear = false, Swoops = Math.Min(swoops + 1, 7) };
                            attack(attacker, defender, AttackType.Swoop);
                        }
                    }

                    attack(attacker, defender, AttackType.Weapon);

                    // Every druid turn ends by leaving bear form while keeping the swoop count. A
                    // bear form gained while defending therefore affects only the druid's next own
                    // turn.
                    attacker.ClassEffect = new DruidClassEffect { Bear = false, Swoops = attacker.ClassEffect?.DruidSwoops() ?? 0 };
                    break;
                }
            case ClassType.Bard:
                {
                    // SideSwaps/2 counts this fighter's own turns in the current fight, because
                    // the two sides alternate by parity. A new song is rolled on the fighter's
                    // first turn and on every fourth turn after that.
                    if ((fight.SideSwaps / 2) % 4 == 0)
                    {
                        // A roll of 0 gives a bad song for one round, 3 gives a medium song for
                        // one round, and 1 or 2 give a good song for two rounds.
                        var quality = Random.Shared.Next(0, 4) switch
                        {
                            0 => (Quality: HarpQuality.Bad, Rounds: 1),
                            3 => (Quality: HarpQuality.Medium, Rounds: 1),
                            _ => (Quality: HarpQuality.Good, Rounds: 2)
                        };
                        var intel = attacker.Attributes[Skilltype.Intelligence];
                        var endurance = attacker.Attributes[Skilltype.Endurance];
                        // Endurance of at least half, and then of at least three quarters, of
                        // intelligence each add a round. For example, intelligence 100 and
                        // endurance 80 pass both checks (50 and 75), so a good song lasts four
                        // rounds.
                        if (endurance >= intel / 2)
                        {
                            quality.Rounds++;
                        }

                        if (endurance >= 3 * intel / 4)
                        {
                            quality.Rounds++;
                        }

                        attacker.ClassEffect = new BardClassEffect { Quality = quality.Quality, Remaining = quality.Rounds };
                    }
                    attack(attacker, defender, AttackType.Weapon);
                    // Remaining drops only after the attack, so the current round still gets the
                    // bonus, and it never goes below zero.
                    if (attacker.ClassEffect is BardClassEffect bardEffect)
                    {
                        bardEffect.Remaining = Math.Max(bardEffect.Remaining - 1, 0);
                    }
                    break;
                }
            case ClassType.Necromancer:
                {
                    // Minions count as active only while Remaining is positive.
                    var minions = attacker.ClassEffect is NecromancerClassEffect { Remaining: > 0 };
                    // With no active minions and a non-mage defender, a coin flip summons a minion
                    // whose first strike replaces this turn's weapon attack. Otherwise the weapon
                    // strikes, preceded by a minion strike when minions are active.
                    if (!minions && defender.Class != ClassType.Mage && Random.Shared.Next() % 2 != 0)
                    {
                        (var minion_type, var rounds) = Random.Shared.Next(0, 3) switch
                        {
                            0 => (Minion.Skeleton, 3),
                            1 => (Minion.Hound, 2),
                            _ => (Minion.Golem, 4)
                        };
                        attacker.ClassEffect = new NecromancerClassEffect
                        {
                            Typ = minion_type,
                            Remaining = rounds,
                            Revived = 0
                        };
                        attack(attacker, defender, AttackType.Minion);
                    }
                    else
                    {
                        if (minions)
                        {
                            attack(attacker, defender, AttackType.Minion);
                        }
                        attack(attacker, defender, AttackType.Weapon);
                    }
                    // Each turn with active minions uses up one round. A skeleton can instead
                    // revive on a coin flip, at most twice, which sets its remaining rounds to
                    // one.
                    if (attacker.ClassEffect is NecromancerClassEffect { Remaining: > 0 } necEffect)
                    {
                        var necro_revive = false;
                        if (necEffect.Typ == Minion.Skeleton && necEffect.Revived < 2 && (Random.Shared.Next() % 2 == 0))
                        {
                            necEffect.Revived++;
                            necro_revive = true;
                        }

                        if (necro_revive)
                        {
                            necEffect.Remaining = 1;
                        }
                        else
                        {
                            necEffect.Remaining--;
                        }
                    }

                    break;
                }
            default: throw new InvalidOperationException($"Unsupported class: {attacker.Class}");
        }

        /// After an attack, we compute whether the state changes, if the defender is dead, we set new HP to his next in line,
        /// otherwise we just swap who's turn it is (which happens automatically in `CurrentFight`)
        if (defender.CurrentHp <= 0)
        {
            // Killing the defender advances the losing team's position. The next turn then sees a
            // new index, starts a new FightDetails, and finds out through Current() whether that
            // team has anyone left.
            switch (attackingSide)
            {
                case BattleSide.Left:
                    Right.CurrentFighterPos += 1;
                    break;
                case BattleSide.Right:
                    Left.CurrentFighterPos += 1;
                    break;
            }
        }

        return null;
    }

    /// <summary>
    /// Zero damage is ignored, and any target left above 0 HP returns early. Only a demon hunter
    /// brought to 0 or below by a non-mage can revive. The chance and restored HP fall with each
    /// earlier revive: 44%/90%, 33%/80%, 22%/70%, 11%/60%, then none.
    /// </summary>
    private static void DoDamage(BattleFighter from, BattleFighter to, long damage)
    {
        if (damage == 0)
        {
            return;
        }

        to.CurrentHp -= damage;
        if (to.CurrentHp > 0)
        {
            return;
        }

        /// This check is a little weird, because this function is also called on death otherwise
        if (to.Class != ClassType.DemonHunter)
        {
            return;
        }

        if (from.Class == ClassType.Mage)
        {
            return;
        }

        var revived = 0;
        if (to.ClassEffect is DemonHunterClassEffect effect)
        {
            revived = effect.Revived;
        }

        (var chance, var hp_restore) = revived switch
        {
            0 => (0.44, 0.90),
            1 => (0.33, 0.80),
            2 => (0.22, 0.70),
            3 => (0.11, 0.60),
            _ => (0.0, 0.0)
        };
        // From the fifth lethal hit onward the chance is zero and the fighter stays down.
        if (chance == 0)
        {
            return;
        }

        // For example, with one earlier revive, a roll below 0.33 restores 80% of MaxHp, so 800 of
        // 1000.
        if (Random.Shared.NextDouble() >= chance)
        {
            return;
        }

        // The revive restores a fraction of MaxHp and stores a new effect that carries the
        // Revived count it read, plus one.
        to.CurrentHp = (long)(hp_restore * to.MaxHp);
        var class_effect = new DemonHunterClassEffect
        {
            Revived = revived + 1
        };
        to.ClassEffect = class_effect;
    }

    /// Computes the attack of `attacker` on `defender`, according to their respective attributes
    private void attack(BattleFighter attacker, BattleFighter defender, AttackType attackType)
    {
        // RageLvl rises on every call, even when the defender is already dead or the strike is
        // then blocked or dodged.
        if (CurrentFight is { } fight)
        {
            fight.RageLvl++;
        }

        // A defender at 0 HP or below takes nothing further, so follow-up strikes in the same turn
        // end here.
        if (defender.CurrentHp <= 0)
        {
            return;
        }
        /// This implies a double/crit still works on the mage
        if (attacker.Class != ClassType.Mage)
        {
            /// Druid bear stance block stuff
            if (defender.Class == ClassType.Druid && Random.Shared.NextDouble() <= 0.35)
            {
                // Against non-mage attackers, a druid defender blocks 35% of strikes and enters
                // bear form, keeping its swoop count.
                defender.ClassEffect = new DruidClassEffect { Bear = true, Swoops = defender.ClassEffect?.DruidSwoops() ?? 0 };
                return;
            }

            /// Scout&&Assassin dodge
            if (defender.Class is ClassType.Scout or ClassType.Assassin)
            {
                // Scouts and assassins dodge half of non-mage strikes.
                if (Random.Shared.Next() % 2 == 0)
                {
                    return;
                }
            }

            // The shield roll uses the defender class's block chance. Because the three defensive
            // checks run in order, a strike already blocked or dodged never reaches it.
            if (defender.Equip.HasShield && defender.Class.BlockChance() > Random.Shared.NextDouble())
            {
                return;
            }
        }

        // A missing weapon or offhand falls back to a default SimWeapon, and minion and swoop
        // strikes use the main weapon's damage range.
        var weapon = (attackType == AttackType.Offhand ? attacker.Equip.Offhand : attacker.Equip.Weapon) ?? new SimWeapon();

        /// rune of anti-x, you get a +xx to enemies resistance to your specified runetype
        double elementalResist = 1;
        // The rune bonus, capped at 60%, is scaled by the share of the defender's matching
        // resistance that remains, with resistance capped at 70. For example, a 40% rune against
        // 30 resistance gives 1 + 0.7 × 0.4 = 1.28.
        if (weapon.RuneAtkBonus is { Item1: var runeAtkElem, Item2: var runeAtkPerc })
        {
            double actual_res = defender.Equip.ElementRes[runeAtkElem];
            /// Reg nizes the rune scaling
            actual_res = 1.0 - Math.Min(actual_res, 70) / 100.0;

            var rune_bonus = Math.Min(runeAtkPerc, 60) / 100.0;
            elementalResist += actual_res * rune_bonus;
        }

        double armorDamageBonus;
        if (attacker.Class == ClassType.Mage)
        {
            armorDamageBonus = 1.0;
        }
        else
        {
            var maxDrVal = defender.Class.MaxDamageReductionVal();
            var maxDrMul = defender.Class.MaxDamageReductionMultiplier();
            // Armor divided by the attacker's level is capped per defender class and then scaled,
            // and mages ignore armor entirely. For example, 5000 armor against level 100 gives 50;
            // with a cap of 50 and a multiplier of 1, the damage factor is 0.5.
            var actualDrVal = Math.Min((double)defender.Equip.Armor / attacker.Level, maxDrVal) * maxDrMul;
            armorDamageBonus = 1.0 - actualDrVal / 100.0;
        }

        /// Does harp give us a bonus against the target(must be either warrior or scout) and has rounds left.
        double classBonus = 1;
        if (attacker.ClassEffect is BardClassEffect { } harpEffect2
            && defender.Class != ClassType.Mage
            && harpEffect2.Remaining > 0)
        {
            // The song bonus applies only while rounds remain and only against non-mages.
            classBonus = harpEffect2.Quality switch
            {
                HarpQuality.Bad => 1.2,
                HarpQuality.Medium => 1.4,
                HarpQuality.Good => 1.6,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// Has this necro summoned a minion
        if (attacker.ClassEffect is NecromancerClassEffect { } necEffect && attackType == AttackType.Minion)
        {
            // A minion strike sets classBonus to its minion's factor, replacing any song value,
            // while a necromancer's weapon strike keeps 1.
            classBonus = necEffect.Typ switch
            {
                Minion.Skeleton => 1.25,
                Minion.Hound => 2.00,
                Minion.Golem => 1.00,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// Druid swoop damage
        if (attacker.ClassEffect is DruidClassEffect && attackType == AttackType.Swoop)
        {
            // A swoop multiplies damage by 3.4.
            classBonus = 3.4;
        }

        /// rage damage increase
        var rageBonus = 1.0 + (CurrentFight?.RageLvl ?? 0) / 6.0;

        var classMain = attacker.Class.MainAttribute();
        double mainAtkStat = attacker.Attributes[classMain];
        double mainDefStat = defender.Attributes[classMain];
        // The attacker's main stat counts in full minus half of the defender's same stat, but
        // never less than half of the attacker's own. Every 10 points add 100%; for example, 1000
        // against 800 gives max(500, 600) = 600, so baseBonus is 61.
        var straightBonus = Math.Max(mainAtkStat / 2, mainAtkStat - mainDefStat / 2);
        var baseBonus = 1.0 + (straightBonus / 10);
        var indirectBonus = attacker.Class.DamageFactor(defender.Class);
        var damageBonus = 1.0 * baseBonus * attacker.PortalDmgBonus * elementalResist * armorDamageBonus * indirectBonus *
                          rageBonus * classBonus;
        // Both weapon bounds are scaled and truncated, then a uniform value between them,
        // inclusive, is drawn.
        long CalculateDamage(int weaponDmg) => (long)Math.Truncate(weaponDmg * damageBonus);

        var min_dmg = CalculateDamage(weapon.MinDmg);
        var max_dmg = CalculateDamage(weapon.MaxDmg);
        var realDamage = Random.Shared.NextInt64(min_dmg, max_dmg + 1);

        /// Critical hits
        var critChance = Math.Min((double)(attacker.Attributes[Skilltype.Luck] * 5) / (defender.Level * 2) / 100, 0.5);
        // The crit chance is luck × 5 divided by twice the defender's level, read as a percentage
        // and capped at 50%; for example, luck 200 against level 100 gives 5%. A crit doubles
        // damage.
        var critDmg = 2.0;
        /// Druid!
        if (attacker.ClassEffect is DruidClassEffect { Bear: true })
        {
            // Bear form adds 0.1 to the crit chance after the cap, so the chance can exceed 50%,
            // and it adds 2 to the multiplier.
            critChance += 0.1;
            critDmg += 2;
        }
        /// Necro!
        else if (attacker.ClassEffect is NecromancerClassEffect { Typ: Minion.Hound })
        {
            critChance += 0.10;
            critDmg += 0.50;
        }

        /// Demon legacy
        if (attacker.Equip.ExtraCritDmg)
        {
            critDmg += 0.05;
        }

        // Each gladiator level above the defender's adds 0.11 to the crit multiplier, and a lower
        // level adds nothing.
        var dmg_diff = Math.Max(attacker.GladiatorLvl - defender.GladiatorLvl, 0);
        critDmg += 0.11 * dmg_diff;

        var critRoll = Random.Shared.NextDouble();
        if (critRoll <= critChance)
        {
            // The crit multiplier is applied to the rolled damage and then truncated.
            realDamage = (long)(realDamage * critDmg);
        }

        DoDamage(attacker, defender, realDamage);
    }

    /// <summary>
    /// Holds up to 10,000 results shared by all battles, keyed by battle instance and simulation
    /// cap.
    /// </summary>
    private static readonly LRUCache<(Battle, int), SimulationResult> battleCache = new(10_000);
}
