/*
 * Holds the state of one unit type in a fortress: level, count, capacity, units in training,
 * training times and costs. It also sends train and upgrade commands for that type through the
 * account. Train and Upgrade log the attempt, warn on an error response and return the response,
 * so callers can stop their loops on failure.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public sealed class FortressUnits(Fortress fortress, FortressUnitType unitType, Account account) : GameElement(
    $"{account.Server.Url}:{account.CharacterName}:{nameof(Fortress)}:{fortress.Account.Server.Url}", account)
{
    public readonly Fortress Fortress = fortress;
    public readonly FortressUnitType UnitType = unitType;

    public int Level { get; set; }

    public int Count { get; set; }

    public int MaxCount { get; set; }

    public int InTraining { get; set; }

    public DateTime TrainingBegan { get; set; }
    public DateTime TrainingFinish { get; set; }

    /// <summary>
    /// Cost per unit for each cost type. CanBeTrained multiplies it by the count.
    /// </summary>
    public EnumMap<CostType, int> TrainingCosts;
    public EnumMap<CostType, int> UpgradeCosts;

    public int AvailableTrainingSlots()
    {
        // Free capacity after units present and in training. For example, MaxCount 20, Count 12
        // and InTraining 3 give 5.
        return MaxCount - Count - InTraining;
    }

    public bool CanBeTrained(int count = -1)
    {
        // -1 means all free slots are checked for affordability.
        if (count == -1)
            count = AvailableTrainingSlots();
        return Fortress.CanAffordResources(TrainingCosts, count, false);
    }

    public bool CanBeUpgraded()
    {
        if (!Fortress.CanAffordResources(UpgradeCosts))
            return false;
        // Highest unit level allowed for each Forge level, indexed by that level.
        int[] forges =
        [
            0, 28, 30, 35,
            40, 45, 50, 55, 62, 70, 77, 85, 95, 105, 115,
            125, 130, 135, 140, 145, 150
        ];

        // The Forge level is clamped into the table. For example, level 3 gives 35, and any level
        // of 20 or more gives 150.
        var forgeLevel = int.Clamp(Fortress.Buildings[FortressBuildingType.Forge].Level,
            0, forges.Length - 1);
        var maxLevel = forges[forgeLevel];
        return Fortress.Units[UnitType].Level < maxLevel;
    }

    public Response Train(int count = 1)
    {
        var unitString = UnitType.ToLocalizedString();
        InfoFmt(Resources.FortressTrainingUnits, unitString);
        var response = Account.Send(new FortressBuildUnitStartCommand(UnitType, count));
        if (response.IsError)
            Warn("Could not train " + unitString + ": " + response.ErrorString);
        return response;
    }

    public Response Upgrade()
    {
        var unitString = UnitType.ToLocalizedString();
        InfoFmt(Resources.FortressUpgradeUnit, unitString, Level);
        var response = Account.Send(new FortressUpgradeUnitCommand(UnitType));
        if (response.IsError)
            Warn("Could not upgrade " + unitString + ": " + response.ErrorString);
        return response;
    }
}
