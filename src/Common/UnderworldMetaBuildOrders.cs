/*
 * Holds two fixed build orders, each an array of BuildCofig entries pairing a building type with a
 * level, listed in the order the levels are meant to be reached. Both begin with HeartOfDarkness 1
 * and SoulExtractor 1, and at each step HeartOfDarkness is raised before other buildings reach the
 * same level, matching the rule that below HoD 15 no building may pass the HoD level. First
 * appearances also follow RequiredLevel: Gate 2 comes after HoD 2, and TimeMachine and Keeper come
 * after HoD 5. Some entries skip levels; Keeper first appears at 3, and GladiatorTrainer jumps
 * from 11 to 15 in the second list.
 */
using TorleLix.Common;
using TorleLix.Properties;

namespace TorleLix.Common;

/// <summary>
/// SfTavern stops at HoD 9 and never lists TrollBlock. TunyGhost takes every building to 15 and
/// ends with GoldPit 100, the only level above 15, which GetMaxLevel allows only after the other
/// buildings are done.
/// </summary>
internal static class UnderworldMetaBuildOrders
{
    /// <summary>
    /// SF-Tavern
    /// </summary>
    public static readonly BuildCofig[] SfTavern =
    [
        new(UnderworldBuildingType.HeartOfDarkness, 1),
        new(UnderworldBuildingType.SoulExtractor, 1),
        new(UnderworldBuildingType.GoblinPit, 1),
        new(UnderworldBuildingType.HeartOfDarkness, 2),
        new(UnderworldBuildingType.Gate, 2),
        new(UnderworldBuildingType.SoulExtractor, 2),
        new(UnderworldBuildingType.HeartOfDarkness, 3),
        new(UnderworldBuildingType.SoulExtractor, 3),
        new(UnderworldBuildingType.Gate, 3),
        new(UnderworldBuildingType.TortureChamber, 1),
        new(UnderworldBuildingType.HeartOfDarkness, 4),
        new(UnderworldBuildingType.SoulExtractor, 4),
        new(UnderworldBuildingType.Gate, 4),
        new(UnderworldBuildingType.GladiatorTrainer, 1),
        new(UnderworldBuildingType.HeartOfDarkness, 5),
        new(UnderworldBuildingType.SoulExtractor, 5),
        new(UnderworldBuildingType.Gate, 5),
        new(UnderworldBuildingType.Keeper, 3),
        new(UnderworldBuildingType.TimeMachine, 1),
        new(UnderworldBuildingType.TortureChamber, 2),
        new(UnderworldBuildingType.TimeMachine, 2),
        new(UnderworldBuildingType.GladiatorTrainer, 3),
        new(UnderworldBuildingType.TortureChamber, 3),
        new(UnderworldBuildingType.HeartOfDarkness, 6),
        new(UnderworldBuildingType.SoulExtractor, 6),
        new(UnderworldBuildingType.Gate, 6),
        new(UnderworldBuildingType.Keeper, 4),
        new(UnderworldBuildingType.GladiatorTrainer, 5),
        new(UnderworldBuildingType.TimeMachine, 4),
        new(UnderworldBuildingType.TortureChamber, 4),
        new(UnderworldBuildingType.GoldPit, 5),
        new(UnderworldBuildingType.HeartOfDarkness, 7),
        new(UnderworldBuildingType.SoulExtractor, 7),
        new(UnderworldBuildingType.Gate, 7),
        new(UnderworldBuildingType.GladiatorTrainer, 6),
        new(UnderworldBuildingType.TimeMachine, 5),
        new(UnderworldBuildingType.TortureChamber, 5),
        new(UnderworldBuildingType.Keeper, 5),
        new(UnderworldBuildingType.HeartOfDarkness, 8),
        new(UnderworldBuildingType.SoulExtractor, 8),
        new(UnderworldBuildingType.Gate, 8),
        new(UnderworldBuildingType.GladiatorTrainer, 7),
        new(UnderworldBuildingType.TortureChamber, 6),
        new(UnderworldBuildingType.GoldPit, 6),
        new(UnderworldBuildingType.Keeper, 6),
        new(UnderworldBuildingType.TimeMachine, 6),
        new(UnderworldBuildingType.HeartOfDarkness, 9),
        new(UnderworldBuildingType.SoulExtractor, 9),
        new(UnderworldBuildingType.Gate, 9),
        new(UnderworldBuildingType.GladiatorTrainer, 8),
    ];

    /// <summary>
    /// Generated using the backpack calculator for the Tophase Strategy.
    /// </summary>
    public static readonly BuildCofig[] TunyGhost =
    [
        new(UnderworldBuildingType.HeartOfDarkness, 1),
        new(UnderworldBuildingType.SoulExtractor, 1),
        new(UnderworldBuildingType.HeartOfDarkness, 2),
        new(UnderworldBuildingType.SoulExtractor, 2),
        new(UnderworldBuildingType.Gate, 2),
        new(UnderworldBuildingType.HeartOfDarkness, 3),
        new(UnderworldBuildingType.SoulExtractor, 3),
        new(UnderworldBuildingType.Gate, 3),
        new(UnderworldBuildingType.TortureChamber, 1),
        new(UnderworldBuildingType.HeartOfDarkness, 4),
        new(UnderworldBuildingType.SoulExtractor, 4),
        new(UnderworldBuildingType.Gate, 4),
        new(UnderworldBuildingType.GladiatorTrainer, 1),
        new(UnderworldBuildingType.HeartOfDarkness, 5),
        new(UnderworldBuildingType.SoulExtractor, 5),
        new(UnderworldBuildingType.Gate, 5),
        new(UnderworldBuildingType.Keeper, 3),
        new(UnderworldBuildingType.TimeMachine, 2),
        new(UnderworldBuildingType.TortureChamber, 2),
        new(UnderworldBuildingType.GladiatorTrainer, 3),
        new(UnderworldBuildingType.TortureChamber, 3),
        new(UnderworldBuildingType.HeartOfDarkness, 6),
        new(UnderworldBuildingType.SoulExtractor, 6),
        new(UnderworldBuildingType.Gate, 6),
        new(UnderworldBuildingType.Keeper, 4),
        new(UnderworldBuildingType.GladiatorTrainer, 5),
        new(UnderworldBuildingType.TimeMachine, 4),
        new(UnderworldBuildingType.TortureChamber, 4),
        new(UnderworldBuildingType.GoldPit, 4),
        new(UnderworldBuildingType.HeartOfDarkness, 7),
        new(UnderworldBuildingType.SoulExtractor, 7),
        new(UnderworldBuildingType.Gate, 7),
        new(UnderworldBuildingType.GladiatorTrainer, 6),
        new(UnderworldBuildingType.Keeper, 5),
        new(UnderworldBuildingType.TortureChamber, 5),
        new(UnderworldBuildingType.TimeMachine, 5),
        new(UnderworldBuildingType.GoldPit, 5),
        new(UnderworldBuildingType.HeartOfDarkness, 8),
        new(UnderworldBuildingType.SoulExtractor, 8),
        new(UnderworldBuildingType.Gate, 8),
        new(UnderworldBuildingType.GladiatorTrainer, 7),
        new(UnderworldBuildingType.Keeper, 6),
        new(UnderworldBuildingType.TortureChamber, 6),
        new(UnderworldBuildingType.TimeMachine, 6),
        new(UnderworldBuildingType.GoldPit, 6),
        new(UnderworldBuildingType.HeartOfDarkness, 9),
        new(UnderworldBuildingType.SoulExtractor, 9),
        new(UnderworldBuildingType.Gate, 9),
        new(UnderworldBuildingType.GladiatorTrainer, 8),
        new(UnderworldBuildingType.Keeper, 7),
        new(UnderworldBuildingType.TortureChamber, 7),
        new(UnderworldBuildingType.TimeMachine, 7),
        new(UnderworldBuildingType.GoldPit, 7),
        new(UnderworldBuildingType.HeartOfDarkness, 10),
        new(UnderworldBuildingType.SoulExtractor, 10),
        new(UnderworldBuildingType.Gate, 10),
        new(UnderworldBuildingType.GladiatorTrainer, 10),
        new(UnderworldBuildingType.Keeper, 8),
        new(UnderworldBuildingType.TortureChamber, 8),
        new(UnderworldBuildingType.TimeMachine, 8),
        new(UnderworldBuildingType.GoldPit, 8),
        new(UnderworldBuildingType.HeartOfDarkness, 11),
        new(UnderworldBuildingType.SoulExtractor, 11),
        new(UnderworldBuildingType.HeartOfDarkness, 12),
        new(UnderworldBuildingType.SoulExtractor, 12),
        new(UnderworldBuildingType.HeartOfDarkness, 13),
        new(UnderworldBuildingType.SoulExtractor, 13),
        new(UnderworldBuildingType.HeartOfDarkness, 14),
        new(UnderworldBuildingType.SoulExtractor, 14),
        new(UnderworldBuildingType.HeartOfDarkness, 15),
        new(UnderworldBuildingType.SoulExtractor, 15),
        new(UnderworldBuildingType.GladiatorTrainer, 11),
        new(UnderworldBuildingType.TimeMachine, 15),
        new(UnderworldBuildingType.GladiatorTrainer, 15),
        new(UnderworldBuildingType.Gate, 15),
        new(UnderworldBuildingType.GoldPit, 15),
        new(UnderworldBuildingType.TortureChamber, 15),
        new(UnderworldBuildingType.Keeper, 15),
        new(UnderworldBuildingType.TrollBlock, 15),
        new(UnderworldBuildingType.GoblinPit, 15),
        new(UnderworldBuildingType.GoldPit, 100),
    ];
}
