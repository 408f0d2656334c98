/*
 * Passes every fight calculation to one shared FightSimulator that is created on first use, and
 * caches only checkItem results. Each result is keyed by two 64-bit hashes: one of the character's
 * stats and one of a string built from the items, gem, foes, both boni, position and simulation
 * type. A collision table keeps every distinct string seen for each hash, and a hash shared by
 * different strings bypasses the cache. An hourly timer removes entries not read in the last hour,
 * and reset clears them all.
 */
#pragma warning disable CA1309, CA1848
using System.Timers;
using Timer = System.Timers.Timer;

namespace TorleLix.Common;

/// <summary>
/// A wrapper around FightSimulator that cashes the results per
/// attacking char class, level, luck, damage and life
/// </summary>
public class CachedFightSimulator : IFightSimulator
{
    #region fields

    /// <summary>
    /// Static, so every instance shares this simulator, and setting MaxSimulatedRounds or RageBonus
    /// through one instance changes them for all instances.
    /// </summary>
    private static readonly Lazy<FightSimulator> simulator = new(() => new FightSimulator());
    /// <summary>
    /// Keyed by (character hash, item hash) and guarded by lock(cache), which the expiry timer also
    /// takes.
    /// </summary>
    private readonly Dictionary<Tuple<long, long>, CacheEntry> cache = new();
    /// <summary>
    /// Maps each hash to the distinct strings that produced it; a list with more than one string
    /// marks a collision.
    /// </summary>
    private readonly Dictionary<long, List<string>> collisionCache = new();
    private readonly Lock collisionCacheWriteLock = new();

    #endregion

    #region constructor

    public CachedFightSimulator()
    {
        Timer = new(3600000);
        Timer.Elapsed += Timer_Elapsed;
        Timer.Start();
    }

    #endregion

    #region properties

    private static FightSimulator Simulator => simulator.Value;

    public Timer Timer { get; }

    public int MaxSimulatedRounds
    {
        get => Simulator.MaxSimulatedRounds;
        set => Simulator.MaxSimulatedRounds = value;
    }

    public double RageBonus
    {
        get => Simulator.RageBonus;
        set => Simulator.RageBonus = value;
    }

    #endregion

    #region methods

    public double CalculateCritChance(long yourLuck, int enemyLevel)
    {
        return Simulator.CalculateCritChance(yourLuck, enemyLevel);
    }

    public double CalculateDamageReduction(IFighter pal, IFighter foe)
    {
        return Simulator.CalculateDamageReduction(pal, foe);
    }

    public double Compare(IFighter oldAcc, IFighter newAcc, IFighter target,
                          (DSkillJar, DSkillJar) accBoni, (DSkillJar, DSkillJar) targetBoni,
                          SimulationType simType = SimulationType.WinChance)
    {
        return Simulator.Compare(oldAcc, newAcc, target, accBoni, targetBoni, simType);
    }

    public int reverseSimulateArmor(IFighter pPal, IFighter pFoe, int palDamage)
    {
        return Simulator.reverseSimulateArmor(pPal, pFoe, palDamage);
    }

    public int reverseSimulateWeaponDamage(IFighter pPal, IFighter pFoe, int foeDamage)
    {
        return Simulator.reverseSimulateWeaponDamage(pPal, pFoe, foeDamage);
    }

    public double simulate(IFighter pPal, IFighter pFoe, (DSkillJar, DSkillJar) skillBoniPal,
                           (DSkillJar, DSkillJar) skillBoniFoe, SimulationType simType = SimulationType.WinChance,
                           bool decreaseLife = false)
    {
        return Simulator.simulate(pPal, pFoe, skillBoniPal, skillBoniFoe, simType);
    }

    public double simulate(Guild g1, Guild g2, SimulationType simType)
    {
        return Simulator.simulate(g1, g2, simType);
    }

    public double simulate(Guild guild, GuildRaid raid, SimulationType simType)
    {
        return Simulator.simulate(guild, raid, simType);
    }

    public double[] checkItem(IEquippableFighter pal, (IItem? old, IItem? @new, IItem? compare) simItems,
                              IFighter[] simFoes, (DSkillJar, DSkillJar) charBoni, (DSkillJar, DSkillJar) foeBoni,
                              Gem? gem = null, ItemType position = ItemType.None,
                              SimulationType simType = SimulationType.WinChance
                             )
    {
        var statsString = getStatsString(pal);
        var charHash = pal.Get64HashCode();
        // A collision on the character hash makes every lookup in this call miss, but the new
        // result is still stored.
        var hasCollision = CheckCollisionHash(charHash, statsString, "CharComp");
        // Returns the cached result and refreshes its access time, or returns an empty array on a
        // miss or a collision. An empty simulated result therefore also reads as a miss and is
        // recomputed each time.
        double[] getValueIfPossible(Tuple<long, long> charItemHash)
        {
            if (cache.TryGetValue(charItemHash, out var ce) && !hasCollision)
            {
                ce.LastAccess = DateTime.Now;
                // CacheEntry is a struct, so the changed copy has to be written back or the new
                // access time is lost.
                cache[charItemHash] = ce;
                return ce.Result;
            }
            return [];
        }

        // The result also depends on the foes, both boni, the position and the simulation type.
        static string boniString((DSkillJar, DSkillJar) boni) => string.Join("/", new[] { boni.Item1, boni.Item2 }
            .Select(j => $"{j.Strength},{j.Dexterity},{j.Intelligence},{j.Endurance},{j.Luck}"));
        var itemString = $"{simItems.old!.ToShortString()}-{simItems.@new?.ToShortString()}-{gem?.GemType}-{gem?.Value}" +
                         $"-{string.Join("/", simFoes.Select(getStatsString))}-{boniString(charBoni)}-{boniString(foeBoni)}-{position}-{simType}";
        var itemHash = HashGen.GetHashCodeInt64(itemString);
        // If the character hash has already collided, || short-circuits, so the item string is
        // neither checked nor recorded.
        hasCollision = hasCollision || CheckCollisionHash(itemHash, itemString, "ItemComp");
        var charItemHash = new Tuple<long, long>(charHash, itemHash);

        double[] value;
        lock (cache)
        {
            value = getValueIfPossible(charItemHash);
        }
        if (value.Length != 0)
        {
            return value;
        }

        lock (cache)
        {
            // Get the value again, as it could've been cached by another thread since the last check

            value = getValueIfPossible(charItemHash);
            if (value.Length != 0)
            {
                return value;
            }

            // The simulation runs while the cache lock is held, so concurrent misses are computed
            // one at a time and the expiry sweep waits for them.
            value = Simulator.checkItem(pal, simItems, simFoes, charBoni, foeBoni, gem, position, simType);

            // The key can already exist when a collision forced a miss; the newer result then
            // replaces the stored one.
            if (cache.ContainsKey(charItemHash))
            {
                cache[charItemHash] = new(value);
            }
            else
            {
                cache.Add(charItemHash, new(value));
            }

            return value;
        }
    }

    public void reset()
    {
        lock (cache)
        {
            cache.Clear();
        }
    }

    /// <summary>
    /// Records value under hash and reports whether more than one distinct string has been seen for
    /// that hash. The first call with A on hash h stores [A] and returns false. A later call with B
    /// on h stores [A, B], logs the collision and returns true, and so does any later call with A.
    /// </summary>
    private bool CheckCollisionHash(long hash, string value, string source)
    {
        using var __ = collisionCacheWriteLock.EnterScope();
        // Check if there might be a collision if the current value wasn't checked yet,
        // but we already checked at least one value with this hash
        if (collisionCache.ContainsKey(hash) && collisionCache[hash].Contains(value))
        {
            // The value is already recorded, so the answer depends only on whether other strings
            // share the hash, and nothing is logged again.
            return collisionCache[hash].Count > 1;
        }

        // Thread-safe initialization of collisionCache[hash]
        if (!collisionCache.ContainsKey(hash))
        {
            using var _ = collisionCacheWriteLock.EnterScope();
            // Check again for the hash, as another Thread might've added it since the last check
            if (!collisionCache.ContainsKey(hash))
            {
                collisionCache.Add(hash, []);
            }
        }

        // Check if the value wasn't checked for this hash yet
        if (!collisionCache[hash].Contains(value))
        {
            using var _ = collisionCacheWriteLock.EnterScope();
            // Again check for the hash, as another Thread might've added it since the last check
            if (!collisionCache[hash].Contains(value))
            {
                collisionCache[hash].Add(value);
                var count = collisionCache[hash].Count;
                if (count > 1)
                {
                    // Logs each time a new distinct string pushes the count above one, so three
                    // strings on one hash log twice.
                    Log.GeneralLog.writeLog($"{count} Collisions from {source} found for hash {hash:X}",
                                            LogWeight.Error, LogSource.Account);

                    File.AppendAllText("Collisions.txt", $"{count} Collisions from {source} found for hash {hash:X}" +
                                                         Environment.NewLine);
                }
            }
        }

        return collisionCache[hash].Count > 1;
    }

    /// <summary>
    /// Runs on a thread-pool thread; taking lock(cache) keeps it from changing the dictionary
    /// during checkItem or reset.
    /// </summary>
    private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        lock (cache)
        {
            // An entry last read at 10:05 survives the 11:00 sweep and is removed at 12:00, so
            // entries live one to two hours after their last access.
            var deadline = DateTime.Now.AddHours(-1);
            var itemsToRemove = cache.Where(kvp => kvp.Value.LastAccess < deadline)
                                     .Select(kvp => kvp.Key)
                                     .ToList();
            foreach (var key in itemsToRemove)
            {
                cache.Remove(key);
            }
        }
    }

    /// <summary>
    /// Builds the text that the collision checks compare, for the character and for each foe;
    /// enchantments are written as their integer value.
    /// </summary>
    private string getStatsString(IFighter target)
    {
        return $"{target.getLevel()}-{target.getPortalDamageModifier()}-" +
               $"{target.getLife()}-{target.getMaxDamage()}" +
               $"-{target.getStrength()}-{target.getIntelligence()}-{target.getDexterity()}" +
               $"-{target.getStamina()}-{target.getLuck()}-{target.getArmor()}" +
               $"-{target.getAverageWeaponDamage()}-{(int)target.GetEnchantments()}";
    }

    #endregion

    #region struct

    /// <summary>
    /// A value type, so dictionary lookups return copies, and a changed access time must be stored
    /// back into the dictionary.
    /// </summary>
    private struct CacheEntry
    {
        #region fields

        private readonly double[] result;
        private DateTime lastAccess;

        #endregion

        #region constructor

        public CacheEntry(double[] result)
        {
            this.result = result;
            lastAccess = DateTime.Now;
        }

        #endregion

        #region properties

        public readonly double[] Result => result;

        public DateTime LastAccess
        {
            readonly get => lastAccess;
            set => lastAccess = value;
        }

        #endregion
    }

    #endregion
}
