/*
 * Defines the fight simulation contract: crit and damage-reduction formulas, single fights, guild
 * fights and raids, item comparisons, and reverse solving for armor or weapon damage. One shared
 * implementation is exposed through Instance and built lazily on first access. It is the caching
 * simulator when UseCaching is set in the global settings at that moment, and the plain simulator
 * otherwise. Lazy keeps that first result, so changing the setting later does not switch the
 * implementation for the rest of the process.
 */
using System;

namespace TorleLix.Common
{
    public interface IFightSimulator
    {
        /// <summary>
        /// With Lazy's default thread-safe mode, the factory runs once even if several threads read
        /// Instance at the same time.
        /// </summary>
        private static readonly Lazy<IFightSimulator> _instance = new(() =>
        {
            if (GlobalSettings.Settings.UseCaching)
            {
                return new CachedFightSimulator();
            }
            else
            {
                return new FightSimulator();
            }
        });

        int MaxSimulatedRounds { get; set; }
        double RageBonus { get; set; }

        double CalculateCritChance(long yourLuck, int enemyLevel);

        double CalculateDamageReduction(IFighter pal, IFighter foe);

        double[] checkItem(IEquippableFighter pal, (IItem oldItem, IItem newItem, IItem newItemEnch) simItems,
            IFighter[] simFoes, (DSkillJar newSkillJar, DSkillJar newSkillJarEnch) charBoni,
            (DSkillJar pppSkillJar, DSkillJar pppSkillJarEnch) foeBoni, Gem gem = null, ItemType position = ItemType.None,
            SimulationType simType = SimulationType.WinChance);

        double Compare(IFighter oldAcc, IFighter newAcc, IFighter target, (DSkillJar, DSkillJar) accBoni,
            (DSkillJar, DSkillJar) targetBoni, SimulationType simType = SimulationType.WinChance);

        int reverseSimulateArmor(IFighter pPal, IFighter pFoe, int palDamage);

        int reverseSimulateWeaponDamage(IFighter pPal, IFighter pFoe, int foeDamage);

        double simulate(IFighter pPal, IFighter pFoe, (DSkillJar, DSkillJar) skillBoniPal,
            (DSkillJar, DSkillJar) skillBoniFoe, SimulationType simType = SimulationType.WinChance,
            bool decreaseLife = false);

        /// <summary>
        /// Simulates a guildfight
        /// </summary>
        /// <param name="g1">Guild one</param>
        /// <param name="g2">Guild two</param>
        /// <param name="simType">simulation type</param>
        double simulate(Guild g1, Guild g2, SimulationType simType);

        double simulate(Guild guild, GuildRaid raid, SimulationType simType);

        void reset();

        public static IFightSimulator Instance => _instance.Value;
    }
}
