/*
 * Estimates win ratios by running many randomized fights between two ordered lineups of
 * fightables. The public entry points build the left and right arrays (pet or account lineup
 * against a monster, player against player, guild members with optional activity handling) and
 * pass them to SimulateFight. SimulateFight repeats PerformSingleFight, which runs the lineups
 * like a relay: the winner of each duel keeps its remaining health and meets the next opponent.
 * PerformFight plays one duel turn by turn through the contexts' delegates. A FightContextPool
 * created per SimulateFight call caches contexts per index pair, so they are reused across
 * iterations and reset after every duel.
 */
using TorleLix.Common.FightContexts;

namespace TorleLix.Common;

/// <summary>
/// Simulates the fights of various types to estimate their outcome (e.g. dungeon, arena, guild fight).
/// </summary>
public class FightSimulator
{
    /// <summary>
    /// With Optimise false the loop never stops early, so these defaults always run all 100,000
    /// fights.
    /// </summary>
    private readonly FightSimulationOptions _defaultOptions = new FightSimulationOptions(100_000, 0, false);

    private readonly FightableContextFactory _fightableContextFactory =
        new FightableContextFactory(new DamageProvider(), new CritChanceProvider(), new Random());

    /// <summary>
    /// Only used to break Reaction ties in PerformFight.
    /// </summary>
    private readonly Random _random = new Random();

    private enum FightOutcome
    {
        LeftSideWin,
        RightSideWin,
        /// <summary>
        /// Produced when a duel hits its round cap; SimulateFight then stops iterating.
        /// </summary>
        SimulationBroken
    }

    public FightSimulationResult SimulatePetDungeon(Pet pet, Monster dungeonMonster,
        FightSimulationOptions? options = null)
    {
        options ??= _defaultOptions;

        return SimulateFight([pet.ToFightable()], [dungeonMonster], options, reduceGladiator: false);
    }

    public FightSimulationResult SimulateDungeon(Account account, Monster dungeonMonster, bool isWithCompanions,
        FightSimulationOptions? options = null)
    {
        options ??= _defaultOptions;

        var left = new List<IFightable>();

        if (isWithCompanions)
        {
            // Missing companions become an empty list; the warning is logged but the account still
            // fights alone.
            var companions = account.Companions?.Values ?? [];

            if (companions.IsEmpty())
            {
                Log.GeneralLog.Warn("Companions were not initialized when simulating dungeon with companions",
                    LogSource.Core);
            }

            left.AddRange(companions);
        }

        // The account goes last, so it only fights once every companion before it has been beaten.
        left.Add(account);

        return SimulateFight(left.ToArray(), [dungeonMonster], options, reduceGladiator: false);
    }

    public FightSimulationResult SimulateArenaFight(Player main, Player opponent,
        FightSimulationOptions? options = null)
    {
        options ??= _defaultOptions;

        return SimulateFight([main], [opponent], options, reduceGladiator: true);
    }

    public FightSimulationResult SimulateGuildFight(Guild main, Guild opponent, bool considerMemberActivity,
        FightSimulationOptions? options = null)
    {
        options ??= new FightSimulationOptions(50_000, 0, false);

        // With activity considered, own members offline for a day or more are dropped, while
        // opponents are kept but weakened below.
        var leftSide = main.Member
            .Where(m => !considerMemberActivity || m.LastOnline > DateTime.Now.AddDays(-1))
            .OfType<IFightable>()
            .ToArray();

        var rightSide = opponent.Member.Select(m =>
            {
                if (!considerMemberActivity) return m;

                var days = (DateTime.Now - m.LastOnline).TotalDays;

                double multi;
                // Example: last online 3 days ago gives 0.5, so 200 endurance becomes 100; 14 days
                // or more gives 0.1, under one day keeps full endurance.
                if (days >= 14) multi = 0.1;
                else if (days >= 1) multi = 0.5;
                else multi = 1;

                // Attributes are cloned separately before writing, so the scaling lands on fresh
                // attribute objects instead of those the guild member holds.
                var result = m.Clone() as GuildPlayer;

                result!.BaseAttributes = result.BaseAttributes.Clone();
                result.BonusAttributes = result.BonusAttributes.Clone();

                // The cast truncates, e.g. 15 * 0.1 = 1.5 becomes 1.
                result.BaseAttributes[Skilltype.Endurance] =
                    (long)(result.BaseAttributes[Skilltype.Endurance] * multi);
                result.BonusAttributes[Skilltype.Endurance] =
                    (long)(result.BonusAttributes[Skilltype.Endurance] * multi);

                return result;
            })
            .OfType<IFightable>()
            .ToArray();

        return SimulateFight(leftSide, rightSide, options, reduceGladiator: false);
    }

    private FightSimulationResult SimulateFight(ReadOnlySpan<IFightable> leftSide,
        ReadOnlySpan<IFightable> rightSide,
        FightSimulationOptions options, bool reduceGladiator)
    {
        var performedWins = 0;
        var fightContextPool = new FightContextPool(_fightableContextFactory, reduceGladiator);

        // Counting from 1 makes Iterations - i the fights still left after this one. Example:
        // Iterations 100, threshold 60, Optimise true, 29 wins after fight 70: 29 + 30 < 60, so
        // the loop stops.
        for (var i = 1; i <= options.Iterations; i++)
        {
            var result = PerformSingleFight(leftSide, rightSide, fightContextPool);

            if (result == FightOutcome.SimulationBroken) break;

            if (result == FightOutcome.LeftSideWin) performedWins++;

            // stop early once the win threshold is reached or can no longer be reached
            if ((performedWins >= options.WinThreshold && options.Optimise) ||
                (performedWins + (options.Iterations - i) < options.WinThreshold && options.Optimise))
                break;
        }

        // The ratio divides by the full Iterations even when the loop stopped early.
        return new FightSimulationResult((decimal)performedWins / options.Iterations, performedWins,
            options.Iterations);
    }

    private FightOutcome PerformSingleFight(ReadOnlySpan<IFightable> leftSide,
        ReadOnlySpan<IFightable> rightSide,
        FightContextPool fightContextPool)
    {
        // Indices point at each side's current fighter; a held health carries a duel winner's
        // remainder into its next duel, null keeps the context's own value.
        var leftI = 0;
        var rightI = 0;
        double? leftHealth = null;
        double? rightHealth = null;

        var fightOutcome = FightOutcome.SimulationBroken;

        // Caps one fight at 10,000 duels; past that the last duel's outcome is returned.
        for (var i = 0; i < 10000; i++)
        {
            // Running past a side's end means all its members lost; the left check comes first, so
            // two empty sides count as a right win.
            if (leftI >= leftSide.Length) return FightOutcome.RightSideWin;

            if (rightI >= rightSide.Length) return FightOutcome.LeftSideWin;

            var fightables = fightContextPool.GetOrCreate(leftI, rightI, leftSide, rightSide);

            // The carried health is written onto the pooled context for the new pair, since the
            // survivor's context from its last duel belongs to a different pair.
            if (leftHealth != null) fightables.left.Health = leftHealth.Value;

            if (rightHealth != null) fightables.right.Health = rightHealth.Value;

            fightOutcome = PerformFight(fightables.left, fightables.right);

            if (fightOutcome == FightOutcome.SimulationBroken) return FightOutcome.SimulationBroken;

            // The winner stays and keeps its health, the loser's side advances to its next member,
            // who starts without carried health.
            if (fightOutcome == FightOutcome.LeftSideWin)
            {
                leftHealth = fightables.left.Health;
                rightI++;
                rightHealth = null;
            }
            else
            {
                rightHealth = fightables.right.Health;
                leftI++;
                leftHealth = null;
            }

            // Both pooled contexts are reset so the pair can be reused in later iterations; the
            // survivor's health was copied out first.
            fightables.left.ResetState();
            fightables.right.ResetState();
        }

        return fightOutcome;
    }


    private FightOutcome PerformFight(IFightableContext leftSide, IFightableContext rightSide)
    {
        // Higher Reaction moves first; equal Reaction is a coin flip.
        var leftStarts = leftSide.Reaction > rightSide.Reaction ||
                         (leftSide.Reaction == rightSide.Reaction && _random.NextDouble() < 0.5);

        IFightableContext attacker;
        IFightableContext defender;
        // Shared by ref across every delegate call in this duel.
        var firstHits = 0;

        if (leftStarts)
        {
            attacker = leftSide;
            defender = rightSide;
        }
        else
        {
            attacker = rightSide;
            defender = leftSide;
        }

        // Pre-fight attacks run starter first, then the other side; a true result ends the duel
        // for the side that made it.
        if (attacker.AttackBeforeFightImplementation is not null &&
            attacker.AttackBeforeFightImplementation(defender, ref firstHits))
        {
            return OutcomeFromBool(leftStarts);
        }

        if (defender.AttackBeforeFightImplementation is not null &&
            defender.AttackBeforeFightImplementation(attacker, ref firstHits))
        {
            return OutcomeFromBool(!leftStarts);
        }

        var outcome = FightOutcome.SimulationBroken;

        // max iterations of fight, else we would get endless rounds
        for (var j = 0; j < 1_000_000; j++)
        {
            if (!(defender.WillSkipRoundImplementation is not null &&
                  defender.WillSkipRoundImplementation(ref firstHits))
                && attacker.AttackImplementation(defender, ref firstHits))
            {
                outcome = OutcomeFromBool(leftStarts);
                break;
            }

            if (!(attacker.WillSkipRoundImplementation is not null &&
                  attacker.WillSkipRoundImplementation(ref firstHits))
                && defender.AttackImplementation(attacker, ref firstHits))
            {
                outcome = OutcomeFromBool(!leftStarts);
                break;
            }
        }

        // Reaching the round cap leaves SimulationBroken, which is logged here.
        if (outcome == FightOutcome.SimulationBroken)
            Log.GeneralLog.Error(
                $"Internal error in fight simulator causing infinite rounds in fight, contexts {leftSide.GetType().Name} - {rightSide.GetType().Name}",
                LogSource.Core);

        return outcome;
    }

    /// <summary>
    /// Example: constitution 1000, level 99, multiplier 5, no portal or rune gives 1000 * 100 * 5 =
    /// 500,000, and the eternity potion makes it 625,000.
    /// </summary>
    public static long GetHealth(ClassType @class, long constitution, int level, double portal, int hpRune,
        bool hasEternityPotion, bool isCompanion)
    {
        var multi = ClassConfigurationProvider.Config[@class].HealthMultiplier;

        // Companion warriors use 6.1 instead of the class multiplier.
        if (isCompanion && @class == ClassType.Warrior)
            multi = 6.1;

        var health = constitution * (level + 1d);

        health *= multi;

        var portalMulti = 1 + portal / 100;
        // The rune bonus is capped at 15 percent.
        var runeMulti = 1 + Math.Min(15, hpRune) / 100d;

        // Each multiplier is rounded up on its own, so the roundings compound.
        health = Math.Ceiling(health * portalMulti);
        health = Math.Ceiling(health * runeMulti);

        if (hasEternityPotion)
            health = Math.Ceiling(health * 1.25);

        return (long)health;
    }

    private static FightOutcome OutcomeFromBool(bool result)
    {
        return result ? FightOutcome.LeftSideWin : FightOutcome.RightSideWin;
    }
}

public record FightSimulationResult(decimal WinRatio, int WonFights, int Iterations);

public record FightSimulationOptions(int Iterations, int WinThreshold, bool Optimise);

/// <summary>
/// Keyed by (left index, right index); each entry holds one context per direction. Copies of this
/// struct share the same dictionary.
/// </summary>
public readonly record struct FightContextPool(FightableContextFactory factory, bool reduceGladiator)
{
    private readonly Dictionary<(int, int), (IFightableContext left, IFightableContext right)> _pool = new();

    public (IFightableContext left, IFightableContext right) GetOrCreate(int left, int right,
        ReadOnlySpan<IFightable> leftSide, ReadOnlySpan<IFightable> rightSide)
    {
        if (!_pool.TryGetValue((left, right), out var fightables))
        {
            // The first context sees the left fighter against the right one, the second the
            // reverse; both are built on first use and cached.
            fightables = (factory.Create(leftSide[left], rightSide[right], reduceGladiator),
                factory.Create(rightSide[right], leftSide[left], reduceGladiator));
            _pool[(left, right)] = fightables;
        }

        return fightables;
    }
}
