/*
 * Describes the next upgrade of one fortress building for remote callers, built in From. Level and
 * cost figures come from the building and its type. The building's missing-requirement flags
 * decide both BlockedBy and IsUpgradable.
 */
using System;
using System.Linq;
using TorleLix.Common;
using TorleLix.Remote.Data;

namespace TorleLix.Remote.Data
{
    public class RemoteFortressUpgradeOption : RemoteBaseClass
    {
        [DataMember(true)]
        public string Name { get; set; } = "";

        public RemoteFortressUpgradeOption() : base("RemoteFortressUpgradeOption")
        {

        }

        public static RemoteFortressUpgradeOption From(FortressBuilding building)
        {
            // All six boolean arguments are passed as true. The returned flags are stored
            // unchanged as BlockedBy, and IsUpgradable is true only when they equal None, so any
            // single flag blocks the upgrade.
            var blockers = building.GetMissingUpgradeRequirement(true, true, true, true, true, true);
            // Gold is silver divided by 100d, so 30000 silver gives 300.0. TimeSeconds is the Time
            // entry of the same cost table.
            return new RemoteFortressUpgradeOption
            {
                Type = building.BuildingType,
                Name = building.BuildingType.ToLocalizedString(),
                CurrentLevel = building.Level,
                MaxLevel = building.BuildingType.MaxLevel(),
                IsMaxLevel = building.IsMaxLevel(),
                WoodCost = building.UpgradeCosts[CostType.Wood],
                StoneCost = building.UpgradeCosts[CostType.Stone],
                GoldCost = building.UpgradeCosts[CostType.Silver] / 100d,
                TimeSeconds = building.UpgradeCosts[CostType.Time],
                BlockedBy = blockers,
                IsUpgradable = blockers == BuildingUpgradeRequirements.None
            };
        }

        [DataMember(true)]
        public FortressBuildingType Type { get; set; }
        [DataMember(true)]
        public int CurrentLevel { get; set; }
        [DataMember(true)]
        public int MaxLevel { get; set; }
        [DataMember(true)]
        public bool IsMaxLevel { get; set; }

        [DataMember(true)]
        public int WoodCost { get; set; }
        [DataMember(true)]
        public int StoneCost { get; set; }
        [Comment("gold for the upgrade, paid from the account's gold")]
        [DataMember(true)]
        public double GoldCost { get; set; }
        [DataMember(true)]
        public long TimeSeconds { get; set; }

        [Comment("if not None, explains why this building cannot be upgraded right now")]
        [DataMember(true)]
        public BuildingUpgradeRequirements BlockedBy { get; set; }
        /// <summary>
        /// As built by From, this always matches BlockedBy == None.
        /// </summary>
        [DataMember(true)]
        public bool IsUpgradable { get; set; }
    }
}
