namespace TorleLix.Common;

/// <summary>
/// One building of the fortress; the gem mine also runs the gem search.
/// </summary>
public sealed class FortressBuilding(FortressBuildingType type, Fortress fortress)
    : GameElement("FortressBuilding", fortress.Account)
{
    public readonly Fortress Fortress = fortress;
    public FortressBuildingType BuildingType { get; } = type;
    public int Level { get; set; }
    public EnumMap<CostType, int> UpgradeCosts { get; set; } = new();

    /// <summary>Price of a gem search, with its whole duration as Time.</summary>
    public EnumMap<CostType, int> SearchPrice { get; set; } = new();

    /// <summary>The search price; while a search runs, Time is the seconds it has left.</summary>
    public EnumMap<CostType, int> SearchCosts
    {
        get
        {
            if (!Fortress.IsGemSearchRunning())
                return SearchPrice;
            var costs = new EnumMap<CostType, int>();
            foreach (var (key, value) in SearchPrice)
                costs[key] = value;
            costs[CostType.Time] = (int)(Fortress.GemSearchFinish - DateTime.Now).TotalSeconds;
            return costs;
        }
    }

    public bool IsMaxLevel() => Level >= BuildingType.MaxLevel();

    /// <summary>The main building when it is below the level this building needs, else None.</summary>
    public FortressBuildingType RemainingBuildingPrerequisites() =>
        Fortress.Buildings[FortressBuildingType.Fortress].Level < BuildingType.RequiredFortressLevel()
            ? FortressBuildingType.Fortress
            : FortressBuildingType.None;

    /// <summary>
    /// Checks run in a fixed order and the first failing one is reported; storage size is checked with the
    /// costs, gold against the gold not saved for other uses.
    /// </summary>
    public BuildingUpgradeRequirements GetMissingUpgradeRequirement(bool includeCosts = true, bool includeGold = true,
        bool includeRes = true, bool includeExpandFinishCheck = true, bool includeStorage = true,
        bool includeDependencies = true)
    {
        if (IsMaxLevel())
            return BuildingUpgradeRequirements.BuildingIsMaxLevel;
        if (includeDependencies && RemainingBuildingPrerequisites() != FortressBuildingType.None)
            return BuildingUpgradeRequirements.BuildDependenciesNotMet;
        if (includeExpandFinishCheck && Fortress.CurrentBuildingUpgrade != FortressBuildingType.None &&
            !Fortress.IsUpgradeFinishable())
            return BuildingUpgradeRequirements.AnotherBuildInProgress;
        var wood = Fortress.Resources[FortressResourceType.Wood];
        var stone = Fortress.Resources[FortressResourceType.Stone];
        if (includeStorage && (UpgradeCosts[CostType.Wood] > wood.MaxSave || UpgradeCosts[CostType.Stone] > stone.MaxSave))
            return BuildingUpgradeRequirements.ResourceStoresNotBigEnough;
        if (!includeCosts)
            return BuildingUpgradeRequirements.None;
        if (includeRes && (UpgradeCosts[CostType.Wood] > wood.Saved || UpgradeCosts[CostType.Stone] > stone.Saved))
            return BuildingUpgradeRequirements.ResourcesMissing;
        if (includeGold && UpgradeCosts[CostType.Silver] / 100d > Account.AvailableGold(MoneyUsage.FortressBuilding))
            return BuildingUpgradeRequirements.GoldMissing;
        return BuildingUpgradeRequirements.None;
    }

    public bool IsUpgradable(bool includeCosts = true, bool includeGold = true, bool includeRes = true,
        bool includeExpandFinishCheck = true, bool includeStorage = true) =>
        GetMissingUpgradeRequirement(includeCosts, includeGold, includeRes, includeExpandFinishCheck, includeStorage) ==
        BuildingUpgradeRequirements.None;

    /// <summary>
    /// Finishes a finishable upgrade first. A "need higher building" refusal puts that building into the
    /// mandatory upgrades; a started upgrade takes this building out of them.
    /// </summary>
    public bool StartUpgrade()
    {
        if (!IsUpgradable())
            return false;
        if (Fortress.IsUpgradeFinishable())
            Fortress.Buildings[Fortress.CurrentBuildingUpgrade].FinishUpgrade();
        var response = Account.Send(new FortressBuildStartCommand(BuildingType, 0));
        if (!response.IsError)
        {
            Fortress.MandatoryUpgrades.Remove(BuildingType);
            Info($"Upgrading {BuildingType.ToLocalizedString()} to level {Level + 1}");
            return true;
        }

        var needed = response.ErrorType switch
        {
            ResponseType.ERR_NEED_HIGHER_MAIN_BUILDING => FortressBuildingType.Fortress,
            ResponseType.ERR_NEED_HIGHER_GUILD => FortressBuildingType.Guild,
            ResponseType.ERR_NEED_HIGHER_MAGETOWER => FortressBuildingType.MagicTower,
            ResponseType.ERR_NEED_HIGHER_BEF_GUILD_BARRACK_MAGETOWER => FortressBuildingType.Wall,
            _ => FortressBuildingType.None
        };
        if (needed != FortressBuildingType.None && !Fortress.MandatoryUpgrades.Contains(needed))
            Fortress.MandatoryUpgrades.Add(needed);
        Warn($"Couldn't upgrade fortress building {BuildingType}: {response.ErrorString}");
        return false;
    }

    public Response FinishUpgrade(bool log = true)
    {
        var response = Account.Send(new FortressBuildFinishCommand(BuildingType, 0));
        if (log && !response.IsError)
            Info($"Finished the upgrade of {BuildingType.ToLocalizedString()}");
        return response;
    }

    /// <summary>Gem mine: there is a level, no search running and the price can be paid.</summary>
    public bool IsSearchPossible() =>
        Level > 0 && !Fortress.IsGemSearchRunning() && Fortress.CanAffordResources(SearchPrice, 1, false);

    public void StartSearch()
    {
        var response = Account.Send(new FortressGemStoneStartCommand(0));
        if (response.IsError)
            Warn("Could not start the gem search: " + response.ErrorString);
        else
            Info("Started a gem search");
    }

    /// <summary>Gem mine: finishes the search, skipping its rest with mushrooms if withMushroom.</summary>
    public void FinishSearch(bool withMushroom = false, bool startNext = false)
    {
        var response = Account.Send(new FortressGemStoneFinishCommand(withMushroom ? 1 : 0));
        if (response.IsError)
        {
            Warn("Could not finish the gem search: " + response.ErrorString);
            return;
        }

        Info($"Finished the gem search (bag slot {response.GemMineResult})");
        if (startNext && IsSearchPossible())
            StartSearch();
    }
}
