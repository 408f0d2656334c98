/*
 * Models one underworld building, holding its level and upgrade costs, and decides whether it can
 * be upgraded before sending start, stop and finish commands through the owning account.
 * GetMissingUpgradeRequirement runs its checks in a fixed order and returns the first one that
 * fails, using RemainingBuildingPrerequisites for the dependency rule. IsUpgradable reduces that
 * result to a bool. StartUpgrade needs IsUpgradable to pass, finishes any finishable upgrade on
 * the underworld, then sends the start command; a "need higher main building" error adds
 * HeartOfDarkness to the underworld's MandatoryUpgrades list.
 */
#region

using System;
using System.Linq;
using TorleLix;
using TorleLix.Common;
using TorleLix.Properties;

#endregion

namespace TorleLix.Common;

public sealed class UnderworldBuilding(UnderworldBuildingType type, Underworld und)
    : GameElement("UnderworldBuilding", und.Account, LogSource.Underworld)
{

    #region Fields

    public readonly UnderworldBuildingType BuildingType = type;
    public readonly Underworld Underworld = und;

    #endregion

    #region Properties

    public int Level
    {
        get;
        set; }

    /// <summary>
    /// Keyed by cost type; only Souls and Silver are read here, with Silver in hundredths of a gold
    /// unit (see the gold check).
    /// </summary>
    public EnumMap<CostType, long> UpgradeCosts
    {
        get;
        set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Every building caps at 15, except GoldPit, which caps at 100 once
    /// FirstUpgradeableBuildingWithoutGoldPit reports no other upgradeable building.
    /// </summary>
    public int GetMaxLevel()
    {
        var nextUpgradeBuilding = Underworld.FirstUpgradeableBuildingWithoutGoldPit();
        return BuildingType == UnderworldBuildingType.GoldPit && nextUpgradeBuilding == UnderworldBuildingType.None
            ? 100
            : 15;
    }

    /// <summary>
    /// Returns the first failing check in this order: max level, dependencies, running upgrade,
    /// storage capacity, then souls and gold on hand; the flags only switch off later checks.
    /// </summary>
    public BuildingUpgradeRequirements GetMissingUpgradeRequirement(bool includeCosts = true,
                                                                    bool includeGold = true,
                                                                    bool includeRes = true,
                                                                    bool includeExpandFinishCheck = true)
    {
        if (Underworld.Buildings[BuildingType].Level >= GetMaxLevel())
            return BuildingUpgradeRequirements.BuildingIsMaxLevel;

        if (RemainingBuildingPrerequisites() != UnderworldBuildingType.None)
            return BuildingUpgradeRequirements.BuildDependenciesNotMet;

        // A running upgrade only blocks when it cannot be finished yet, since StartUpgrade
        // finishes a finishable one before starting the next.
        if (includeExpandFinishCheck
            && !Underworld.IsUpgradeFinishable()
            && Underworld.BuildingUpgrade != UnderworldBuildingType.None)
            return BuildingUpgradeRequirements.AnotherBuildInProgress;

        // Runs even when includeCosts is false, because a cost above storage capacity can never be
        // saved up, whatever the current stock.
        if (Underworld.Buildings[BuildingType].UpgradeCosts[CostType.Souls] >
            Underworld.Resources[UnderworldResourceType.Souls].MaxSave)
            return BuildingUpgradeRequirements.ResourceStoresNotBigEnough;

        if (includeCosts)
        {
            if (includeRes
                && UpgradeCosts[CostType.Souls] >
                Underworld.Resources[UnderworldResourceType.Souls].Saved)
                return BuildingUpgradeRequirements.ResourcesMissing;

            // Silver is scaled to gold before comparing: a cost of 25000 silver needs 250
            // available gold.
            if (includeGold && UpgradeCosts[CostType.Silver] / 100.0 >
                Underworld.Account.AvailableGold(MoneyUsage.UnderworldBuilding))
                return BuildingUpgradeRequirements.GoldMissing;
        }

        return BuildingUpgradeRequirements.None;
    }

    public bool IsUpgradable(bool includeCosts = true,
                             bool includeGold = true,
                             bool includeRes = true,
                             bool includeExpandFinishCheck = true)
    {
        return GetMissingUpgradeRequirement(includeCosts, includeGold, includeRes, includeExpandFinishCheck) ==
               BuildingUpgradeRequirements.None;
    }

    /// <summary>
    /// Checks if a given building can be upgraded within the underworld.
    /// This does not check if it has the required resources as well as the upgraded building cost, only that
    /// the Heart of Darkness has a high enough level and, for the gold pit, that other buildings are done first.
    /// </summary>
    /// <returns>Returns which building is needed, else none</returns>
    public UnderworldBuildingType RemainingBuildingPrerequisites()
    {
        if (BuildingType == UnderworldBuildingType.HeartOfDarkness)
            return UnderworldBuildingType.None;

        // if any building is above the hod lvl, check for hod
        var hodLvl = Underworld.Buildings[UnderworldBuildingType.HeartOfDarkness].Level;
        // Below HoD level 15 no building may pass the HoD level: with HoD at 4, a building at
        // level 4 returns HeartOfDarkness. From HoD 15 on, this cap no longer applies.
        if (hodLvl < 15 && Level >= hodLvl)
            return UnderworldBuildingType.HeartOfDarkness;

        // RequiredLevel is the HoD level a type needs at all, so GoldPit (4) is blocked while HoD
        // is at 3, even at building level 0.
        if (hodLvl < BuildingType.RequiredLevel())
            return UnderworldBuildingType.HeartOfDarkness;

        if (BuildingType == UnderworldBuildingType.GoldPit)
        {
            // Beyond level 15 the gold pit waits for the other buildings, which matches the raised
            // cap in GetMaxLevel.
            if (Level < 15)
                return UnderworldBuildingType.None;
            return Underworld.FirstUpgradeableBuildingWithoutGoldPit();
        }

        return UnderworldBuildingType.None;
    }

    public bool StartUpgrade()
    {
        if (!IsUpgradable())
            return false;

        // Frees the single upgrade slot first; otherwise the new start would collide with the
        // finished but unclaimed upgrade.
        if (Underworld.IsUpgradeFinishable())
            Underworld.Buildings[Underworld.BuildingUpgrade].FinishUpgrade();

        var res = Underworld.Account.Send(new UnderworldBuildStartCommand(BuildingType));

        if (!res.IsError)
        {
            InfoFmt(Resources.UnderworldBuildingUpgrade, BuildingType.ToLocalizedString());
            return true;
        }

        // The Contains check keeps HeartOfDarkness from being queued more than once by repeated
        // failures.
        if (res.ErrorType.Equals(ResponseType.ERR_NEED_HIGHER_MAIN_BUILDING)
            && !Underworld.MandatoryUpgrades.Contains(UnderworldBuildingType.HeartOfDarkness))
        {
            Underworld.MandatoryUpgrades.Add(UnderworldBuildingType.HeartOfDarkness);
            if (Underworld.MandatoryUpgrades.Count > 0)
                Info("I've set " + Enum.GetName(Underworld.MandatoryUpgrades.Last().GetType(), Underworld.MandatoryUpgrades.Last())
                     + " to priority list because it's needed for next building.");
            return false;
        }
        // The warning lists every building level and every resource's in-building amount, each
        // joined with '/', to help trace the failure.
        Underworld.Account.Log.writeLog(
            $"Couldn't upgrade underworld building {BuildingType}: {res.ErrorString}\r\n"
            + $"Levels: [{Underworld.Buildings.Values.Select(a => a.Level).Join('/')}]\r\n"
            + $"Resources: [{Underworld.Resources.Values.Select(a => a.InBuilding).Join('/')}]",
            LogWeight.Warn,
            LogSource.Underworld)?.send("");
        return false;
    }

    public void AbortUpgrade()
    {
        // The server response is not checked and no local state changes here.
        Underworld.Account.Send(new UnderworldBuildStopCommand(BuildingType));
    }

    public void FinishUpgrade()
    {
        // The finished message is logged whatever the server responds.
        Underworld.Account.Send(new UnderworldBuildFinishCommand(BuildingType));
        InfoFmt(Resources.UnderworldBuildingUpgradeFinished, BuildingType.ToLocalizedString());
    }

    #endregion
}
