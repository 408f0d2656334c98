/*
 * Keeps the account's fortress state and acts on it. The constructor creates every building, unit
 * and produced-resource object once, and the Update methods overwrite their fields in place from
 * the server values, so references to them stay valid across updates. GetNextBuilding and
 * CanAffordResources read whatever levels, prices and stores the parsers last stored. RerollEnemy
 * and Attack send commands through the account and only log the outcome.
 */
namespace TorleLix.Common;

/// <summary>
/// The account's fortress. The parsers below define the server layouts: key fortress (levels of the 13
/// buildings in FortressBuildingType order, then the values at the constants), fortressstorage (saved wood,
/// stone, max save wood, stone, next max save wood, stone), fortressunits (5 values a unit in unit order:
/// count, in training, max count, training began, training finish), unitlevel (a level a unit), unitprice
/// (Time, Silver, Wood, Stone a unit), upgradeprice (Silver, Wood, Stone a unit), fortressprice (Time, Silver,
/// Wood, Stone for Fortress..Wall, then for the gem search) and fortressGroupPrice (the same four values).
/// Times are server unix seconds, 0 for none.
/// </summary>
public sealed class Fortress : GameElement
{
    /// <summary>
    /// Positions in the fortress value. InBuilding, MaxInBuilding and PerHour each start a block of
    /// three, one per entry of Produced; for example, stone in its building is at InBuilding + 1 =
    /// 21.
    /// </summary>
    public const int UpgradeBuilding = 13, UpgradeFinishTime = 14, UpgradeBeganTime = 15, GemSearchFinishTime = 16,
        NextEnemy = 17, NextFreeEnemyTime = 18, ResourceTime = 19, InBuilding = 20, MaxInBuilding = 23, PerHour = 26,
        FortressRank = 29, FortressHonor = 30;

    /// <summary>
    /// The order matters: index i selects the i-th value of each three-value block, and
    /// UpdateStorage reads only the first two entries, wood and stone.
    /// </summary>
    private static readonly FortressResourceType[] Produced =
        [FortressResourceType.Wood, FortressResourceType.Stone, FortressResourceType.Experience];

    public Fortress(Account acc) : base("Fortress", acc)
    {
        // Keys every building type declared before None, so Buildings[None] throws
        // KeyNotFoundException.
        Buildings = Enum.GetValues<FortressBuildingType>().Where(t => t < FortressBuildingType.None)
            .ToDictionary(t => t, t => new FortressBuilding(t, this));
        // Each unit starts with empty cost maps, so costs can be read before the price parsers
        // have run.
        Units = Enum.GetValues<FortressUnitType>().ToDictionary(t => t,
            t => new FortressUnits(this, t, acc) { TrainingCosts = new(), UpgradeCosts = new() });
        Resources = Produced.ToDictionary(t => t, t => new FortressResource(t, this));
    }

    public Dictionary<FortressBuildingType, FortressBuilding> Buildings { get; }
    public Dictionary<FortressUnitType, FortressUnits> Units { get; }
    public Dictionary<FortressResourceType, FortressResource> Resources { get; }
    public List<FortressBuildingType> MandatoryUpgrades { get; } = [];

    /// <summary>
    /// None while nothing is being built; UpdateFromFortressData sets it.
    /// </summary>
    public FortressBuildingType CurrentBuildingUpgrade { get; private set; } = FortressBuildingType.None;
    public DateTime UpgradeBegan { get; private set; }
    public DateTime UpgradeFinish { get; private set; }
    public DateTime GemSearchFinish { get; private set; }
    public long FortressNextEnemyId { get; private set; }
    public DateTime FortressNextFreeEnemyDate { get; private set; }
    public long LastResourceUpdate { get; private set; }
    public int Rank { get; set; }
    public int Honor { get; set; }

    /// <summary>
    /// Upgrade times are already converted to local time, so the comparison uses DateTime.Now.
    /// </summary>
    public bool IsUpgradeFinishable() =>
        CurrentBuildingUpgrade != FortressBuildingType.None && UpgradeFinish <= DateTime.Now;

    public bool IsGemSearchRunning() => GemSearchFinish > DateTime.Now;

    public bool IsGemSearchFinishable() => GemSearchFinish.IsSet() && GemSearchFinish <= DateTime.Now;

    public FortressBuilding GetGemMine() => Buildings[FortressBuildingType.GemMine];

    /// <summary>
    /// Custom takes the head of the priority list (or turns to Even once it is empty); every other order
    /// takes the lowest building that may grow, the cheaper one on equal levels.
    /// </summary>
    public FortressBuilding? GetNextBuilding()
    {
        // Custom returns the head of the list without checking that it is upgradable; this method
        // does not remove the head.
        if (Settings.FortressBuildingOrder == BuildingOrder.Custom)
        {
            if (Settings.FortressOrderPriority.Count > 0)
                return Buildings[Settings.FortressOrderPriority[0]];
            // The setting switches to Even for good, so this message appears once and the search
            // below then runs.
            Info(TorleLix.Properties.Resources.CustomOrderFinished);
            Settings.FortressBuildingOrder = BuildingOrder.Even;
        }

        // The tuple compares level first and then silver. For example, level 4 beats two level-5
        // buildings, and between levels 5/300 and 5/200 silver the 200 one wins. The result is
        // null when no building qualifies.
        return Buildings.Values
            .Where(b => b.BuildingType != FortressBuildingType.GroupBonus && b.IsUpgradable(false, true, true, false))
            .MinBy(b => (b.Level, b.UpgradeCosts[CostType.Silver]));
    }

    /// <summary>Wood and stone from storage, and gold if checkGold, for count times the costs.</summary>
    public bool CanAffordResources(EnumMap<CostType, int> costs, int count = 1, bool checkGold = true) =>
        (long)costs[CostType.Wood] * count <= Resources[FortressResourceType.Wood].Saved &&
        (long)costs[CostType.Stone] * count <= Resources[FortressResourceType.Stone].Saved &&
        (!checkGold || costs[CostType.Silver] * count / 100d <= Account.AvailableGold(MoneyUsage.FortressBuilding));

    /// <summary>
    /// A failure is only logged; the caller cannot tell whether the reroll happened.
    /// </summary>
    public void RerollEnemy(bool withMushroom)
    {
        var response = Account.Send(new FortressRerollEnemyCommand(withMushroom, 0));
        if (response.IsError)
            Warn("Could not look for a new fortress opponent: " + response.ErrorString);
    }

    /// <summary>
    /// The loot is used only in the log line; with null loot, both amounts print as empty.
    /// </summary>
    public void Attack(int soldiers, string name, EnumMap<CostType, int>? loot)
    {
        Info($"Attacking the fortress of {name} with {soldiers} soldiers (wood {loot?[CostType.Wood]}, stone {loot?[CostType.Stone]})");
        // The reward is logged only when the send succeeds and carries a fight reward.
        var response = Account.Send(new FortressStartPlayerFightCommand(soldiers));
        if (response.IsError)
            Warn("Could not attack " + name + ": " + response.ErrorString);
        else if (response.FightResponse?.Reward is { } reward)
            Info(string.Format(TorleLix.Properties.Resources.Arenaattack, name, reward.LocalizedResultString));
    }

    /// <summary>
    /// A building's level sits at the index of its enum value, so FortressBuildingType order must
    /// match the server layout.
    /// </summary>
    public void UpdateFromFortressData(long[] data)
    {
        foreach (var building in Buildings.Values)
            building.Level = (int)data[(int)building.BuildingType];
        // The server sends the building type plus one, with 0 for none; for example, 3 means type
        // 2.
        CurrentBuildingUpgrade = data[UpgradeBuilding] > 0
            ? (FortressBuildingType)(data[UpgradeBuilding] - 1)
            : FortressBuildingType.None;
        UpgradeFinish = Account.Server.GetLocalTime(data[UpgradeFinishTime]);
        UpgradeBegan = Account.Server.GetLocalTime(data[UpgradeBeganTime]);
        GemSearchFinish = Account.Server.GetLocalTime(data[GemSearchFinishTime]);
        FortressNextEnemyId = data[NextEnemy];
        FortressNextFreeEnemyDate = Account.Server.GetLocalTime(data[NextFreeEnemyTime]);
        // Unlike the other times, this value stays in raw server seconds.
        LastResourceUpdate = data[ResourceTime];
        // For Stone (i = 1), the loop reads positions 21, 24 and 27.
        foreach (var (i, type) in Produced.Index())
        {
            Resources[type].InBuilding = data[InBuilding + i];
            Resources[type].MaxInBuilding = data[MaxInBuilding + i];
            Resources[type].PerHour = (int)data[PerHour + i];
        }

        Rank = (int)data[FortressRank];
        Honor = (int)data[FortressHonor];
    }

    public void UpdateStorage(long[] data)
    {
        // Only wood and stone have a store; for stone, it reads data[1], data[3] and data[5].
        for (var i = 0; i < 2; i++)
        {
            var resource = Resources[Produced[i]];
            (resource.Saved, resource.MaxSave, resource.MaxSaveNext) = (data[i], data[2 + i], data[4 + i]);
        }
    }

    public void UpdateUnits(long[] data)
    {
        foreach (var unit in Units.Values)
        {
            // Unit types start at 1, so the second unit reads positions 5 to 9.
            var o = ((int)unit.UnitType - 1) * 5;
            unit.Count = (int)data[o];
            unit.InTraining = (int)data[o + 1];
            unit.MaxCount = (int)data[o + 2];
            unit.TrainingBegan = Account.Server.GetLocalTime(data[o + 3]);
            unit.TrainingFinish = Account.Server.GetLocalTime(data[o + 4]);
        }
    }

    public void UpdateUnitLevels(string unitlevel)
    {
        var data = SFTools.MakeList(unitlevel);
        // int.Parse throws on a non-numeric entry, which stops the update midway.
        foreach (var unit in Units.Values)
            unit.Level = int.Parse(data[(int)unit.UnitType - 1]);
    }

    public void UpdateUnitPrice(string unitprice)
    {
        var data = SFTools.MakeList(unitprice);
        // Four prices per unit: the second unit starts at entry 4.
        foreach (var unit in Units.Values)
            unit.TrainingCosts = Prices(data, ((int)unit.UnitType - 1) * 4, CostType.Time, CostType.Silver, CostType.Wood, CostType.Stone);
    }

    public void UpdateUnitUpgradePrice(string upgradeprice)
    {
        var data = SFTools.MakeList(upgradeprice);
        // Three prices per unit, with no time entry: the second unit starts at entry 3.
        foreach (var unit in Units.Values)
            unit.UpgradeCosts = Prices(data, ((int)unit.UnitType - 1) * 3, CostType.Silver, CostType.Wood, CostType.Stone);
    }

    public void UpdateBuildingPrices(string fortressprice)
    {
        var data = SFTools.MakeList(fortressprice);
        // Buildings before GroupBonus read four values at type · 4; the gem-search block follows
        // directly at GroupBonus · 4.
        foreach (var building in Buildings.Values.Where(b => b.BuildingType < FortressBuildingType.GroupBonus))
            building.UpgradeCosts = Prices(data, (int)building.BuildingType * 4, CostType.Time, CostType.Silver, CostType.Wood, CostType.Stone);
        GetGemMine().SearchPrice = Prices(data, (int)FortressBuildingType.GroupBonus * 4, CostType.Time, CostType.Silver, CostType.Wood, CostType.Stone);
    }

    /// <summary>
    /// The group bonus prices arrive in a value of their own, so they start at offset 0.
    /// </summary>
    public void UpdateGroupBonusPrices(string fortressGroupPrice) =>
        Buildings[FortressBuildingType.GroupBonus].UpgradeCosts = Prices(SFTools.MakeList(fortressGroupPrice), 0,
            CostType.Time, CostType.Silver, CostType.Wood, CostType.Stone);

    /// <summary>
    /// Fills the given cost types in order from consecutive entries starting at offset; cost types
    /// not passed keep the map's default, and each value is cast down to int.
    /// </summary>
    private static EnumMap<CostType, int> Prices(List<string> data, int offset, params CostType[] types)
    {
        var prices = new EnumMap<CostType, int>();
        foreach (var (i, type) in types.Index())
            prices[type] = (int)SFTools.ConvertToInt64(data[offset + i]);
        return prices;
    }
}
