using System.Collections.Generic;

namespace TorleLix.Common;

/// <summary>
/// State of one unit type, filled from server fields by Update.
/// </summary>
public sealed class UnderworldUnits : GameElement
{
    public readonly Underworld Underworld;
    public readonly UnderworldUnitType UnitType;

    public UnderworldUnits(UnderworldUnitType unitType, Underworld underworld)
        : base("UnderworldUnits", underworld.Account, LogSource.Underworld) => (UnitType, Underworld) = (unitType, underworld);

    private int upgradedAmount;
    private int level;

    /// <summary>
    ///  Gets the amount of units that are already upgraded once or multiple times.
    /// </summary>
    public int UpgradedAmount
    {
        get => upgradedAmount;
        // Changes go through SetTrackedField with a per-type key. Any type other than Goblin or
        // Troll uses the Keeper key.
        private set => Account.SetTrackedField(ref upgradedAmount, value,
            UnitType switch
            {
                UnderworldUnitType.Goblin => "UnderworldGoblinUpgrades",
                UnderworldUnitType.Troll => "UnderworldTrollUpgrades",
                _ => "UnderworldKeeperUpgrades"
            });
    }
    /// <summary>
    ///  Gets the Level of the Units.
    ///  This is:
    ///  the amount from the hacienda that determines the level
    ///  the value used for upgrading
    ///  and the Level that is taken into account when equipment is used
    /// </summary>
    public int Level
    {
        get => level;
        private set => Account.SetTrackedField(ref level, value,
            UnitType switch
            {
                UnderworldUnitType.Goblin => "UnderworldGoblinUnitLevel",
                UnderworldUnitType.Troll => "UnderworldTrollUnitLevel",
                _ => "UnderworldKeeperUnitLevel"
            });
    }

    public int Count { get; private set; }
    public int AttributeBonus { get; private set; }
    public EnumMap<CostType, int> UpgradeCosts { get; set; } = new();

    public bool CanBeUpgraded()
    {
        long souls = Underworld.Resources[UnderworldResourceType.Souls].Saved;

        if (UpgradeCosts[CostType.Souls] > souls)
        {
            return false;
        }

        // The silver cost is in hundredths. For example, 25000 is compared as 250.0 against
        // EffectiveGold.
        double silver = UpgradeCosts[CostType.Silver] / 100.0;
        return silver <= Account.EffectiveGold;
    }

    public bool Upgrade()
    {
        Response response = Account.Send(new UnderworldUpgradeUnitCommand(UnitType));
        // The log is written before the error check and shows the level held before this upgrade.
        // Level changes only on the next Update.
        InfoFmt(TorleLix.Properties.Resources.FortressUpgradeUnit, UnitType.ToLocalizedString(), Level);
        return !response.IsError;
    }

    /// <summary>
    /// Expects at least four numeric fields, in this order: upgraded amount, count, attribute
    /// bonus, level. int.Parse throws otherwise.
    /// </summary>
    public void Update(List<string> data)
    {
        UpgradedAmount = int.Parse(data[0]);
        Count = int.Parse(data[1]);
        AttributeBonus = int.Parse(data[2]);
        Level = int.Parse(data[3]);
    }
}
