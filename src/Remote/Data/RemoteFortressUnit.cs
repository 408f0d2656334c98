/*
 * Turns one fortress unit group into a snapshot for remote callers, copying level, counts and
 * training state from a FortressUnits object in From. Costs are read from its training and upgrade
 * tables by CostType, and silver is turned into gold. Both training fields come from one read of
 * the free training slots, so they agree with each other.
 */
using System;
using System.Linq;
using TorleLix.Common;
using TorleLix.Remote.Data;

namespace TorleLix.Remote.Data
{
    public class RemoteFortressUnit : RemoteBaseClass
    {
        public RemoteFortressUnit() : base("RemoteFortressUnit")
        {
        }

        [DataMember(true)]
        public TorleLix.Common.FortressUnitType Type { get; set; }
        [DataMember(true)]
        public int Level { get; set; }
        [Comment("units ready to fight")]
        [DataMember(true)]
        public int Count { get; set; }
        [Comment("most units the buildings allow, trained or in training")]
        [DataMember(true)]
        public int MaxCount { get; set; }
        [DataMember(true)]
        public int InTraining { get; set; }
        [DataMember(true)]
        public DateTime TrainingFinish { get; set; }
        /// <summary>
        /// As built by From, never negative, because From clamps the slot count at 0.
        /// </summary>
        [Comment("free slots TrainUnit can still fill")]
        [DataMember(true)]
        public int TrainableCount { get; set; }

        [DataMember(false)]
        public int TrainingWoodCost { get; set; }
        [DataMember(false)]
        public int TrainingStoneCost { get; set; }
        [Comment("gold per unit, paid from the account's gold")]
        [DataMember(false)]
        public double TrainingGoldCost { get; set; }
        [DataMember(false)]
        public int UpgradeWoodCost { get; set; }
        [DataMember(false)]
        public int UpgradeStoneCost { get; set; }

        [Comment("a free slot and enough wood and stone for one more unit, as the bot checks it. Gold isn't checked")]
        [DataMember(true)]
        public bool CanTrain { get; set; }
        [Comment("enough resources and forge level for the next level, as the bot checks it")]
        [DataMember(true)]
        public bool CanUpgrade { get; set; }

        public static RemoteFortressUnit From(FortressUnits units)
        {
            // The slot count is read once. A value of 0 or below gives TrainableCount 0 and
            // CanTrain false, whatever CanBeTrained(1) says: -3 slots gives 0 and false. With 4
            // slots, TrainableCount is 4 and CanTrain depends on CanBeTrained(1).
            var freeSlots = units.AvailableTrainingSlots();
            // Silver is divided by 100d, so a training cost of 1250 silver becomes 12.5 gold. The
            // double divisor keeps the fraction that integer division would drop.
            return new RemoteFortressUnit
            {
                Type = units.UnitType,
                Level = units.Level,
                Count = units.Count,
                MaxCount = units.MaxCount,
                InTraining = units.InTraining,
                TrainingFinish = units.TrainingFinish,
                TrainableCount = Math.Max(freeSlots, 0),
                TrainingWoodCost = units.TrainingCosts[CostType.Wood],
                TrainingStoneCost = units.TrainingCosts[CostType.Stone],
                TrainingGoldCost = units.TrainingCosts[CostType.Silver] / 100d,
                UpgradeWoodCost = units.UpgradeCosts[CostType.Wood],
                UpgradeStoneCost = units.UpgradeCosts[CostType.Stone],
                CanTrain = freeSlots > 0 && units.CanBeTrained(1),
                CanUpgrade = units.CanBeUpgraded(),
            };
        }
    }
}
