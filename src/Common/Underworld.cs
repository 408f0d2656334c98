/*
 * Tracks one account's underworld. The constructor creates one building, unit group and resource
 * object per enum value, and the update methods fill them by reading fixed positions out of flat
 * server responses. UpdateTowerResponse sets levels, units, resources and upgrade timing, while
 * the two price methods attach upgrade costs to buildings and units. GetNextBuilding then picks
 * the next building to upgrade from those stored levels and silver costs, following the configured
 * build order, and may switch that order to Even once a meta or custom order runs out. Attack
 * looks up an opponent, starts an underworld fight and logs the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common
{
    /// <summary>
    ///     Represents the account's underworld.
    /// </summary>
    public sealed class Underworld : GameElement
    {
        /// <summary>
        /// Drawn once per instance, in the range 1 to just under 2 minutes, so the finish check
        /// waits a fixed random delay past the reported finish time.
        /// </summary>
        private readonly double _upgradeExtraWait = Random.Shared.NextDouble() + 1;

        /// <summary>
        /// When non-empty, the custom build order accepts only the building type stored last in
        /// this list.
        /// </summary>
        public readonly List<UnderworldBuildingType> MandatoryUpgrades = [];

        /// <summary>
        /// Starts at -1 and is changed only by outside assignment.
        /// </summary>
        public int Rank { get; set; } = -1;

        /// <summary>
        ///     Constructor for the underworld.
        /// </summary>
        /// <param name="acc">Account that owns the underworld.</param>
        public Underworld(Account acc)
            : base("Underworld", acc, LogSource.Underworld)
        {
            // Every building enum value except None gets an entry, so Buildings has no key for
            // None; the update loops skip None for this reason.
            Buildings = Enum.GetValues<UnderworldBuildingType>()
                .Where(type => type != UnderworldBuildingType.None)
                .ToDictionary(types => types, types => new UnderworldBuilding(types, this));

            // Unlike buildings and resources, units are created for every enum value, with no
            // filter.
            Units = Enum.GetValues<UnderworldUnitType>()
                .ToDictionary(types => types, types => new UnderworldUnits(types, this));

            Resources = Enum.GetValues<UnderworldResourceType>()
                .Where(type => type != UnderworldResourceType.None)
                .ToDictionary(types => types, types => new UnderworldResource(types, this));
        }

        /// <summary>
        ///     Level of the enemies in the underworld.
        /// </summary>
        public int LureLevel { get; private set; }

        /// <summary>
        ///     Timestamp when the resources have been calculated.
        /// </summary>
        public int RessourceTimeStamp { get; private set; }

        /// <summary>
        ///     Time when the current upgrade began.
        /// </summary>
        public DateTime UpgradeBegan { get; private set; }

        /// <summary>
        ///     Time when the current submit will end.
        /// </summary>
        public DateTime UpgradeFinish { get; private set; }

        /// <summary>
        ///     Building that is currently being upgraded.
        /// </summary>
        public UnderworldBuildingType BuildingUpgrade { get; private set; }

        /// <summary>
        ///     List of all resources in the Underworld.
        /// </summary>
        public Dictionary<UnderworldResourceType, UnderworldResource> Resources { get; }

        /// <summary>
        ///     List of all buildings in the Underworld.
        /// </summary>
        public Dictionary<UnderworldBuildingType, UnderworldBuilding> Buildings { get; }

        /// <summary>
        ///     List of all units in the Underworld.
        /// </summary>
        public Dictionary<UnderworldUnitType, UnderworldUnits> Units { get; }

        /// <summary>
        ///     Number of attacks that have been against the underworld today.
        /// </summary>
        public int LuredToday { get; private set; }

        /// <summary>
        ///     True if the underworld is unlocked
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        ///     Maximum number of attacks against the underworld.
        /// </summary>
        public int MaxLures => Math.Min(Buildings[UnderworldBuildingType.Gate].Level, 5);

        /// <summary>
        ///     Whether underworld upgrade is ready to finish now.
        /// </summary>
        public bool IsUpgradeFinishable()
        {
            // With no building under construction there is nothing to finish.
            if (BuildingUpgrade == UnderworldBuildingType.None)
            {
                return false;
            }
            // Example: with an extra wait of 1.5, an upgrade reported to finish at 12:00 counts as
            // finishable only after 12:01:30 on the local clock.
            return UpgradeFinish.AddMinutes(_upgradeExtraWait) < DateTime.Now;
        }

        /// <summary>
        ///     Updates the underworld with a TowerInfo response.
        /// </summary>
        public void UpdateTowerResponse(List<string> data)
        {
            // Resets every building to level 0 and marks the underworld off; units and resources
            // keep their previous values.
            void disableUnderworld()
            {
                foreach (var building in Buildings.Values)
                {
                    building.Level = 0;
                }
                IsEnabled = false;
            }

            // A response shorter than 10 entries leaves all state unchanged.
            if (data.Count < 10)
            {
                return;
            }
            // The underworld is switched off while the fortress gem mine is below level 10, before
            // any building data is read.
            if (Account.Fortress.GetGemMine().Level < 10)
            {
                // Not allowed yet
                disableUnderworld();
                return;
            }

            const int buildingOffset = 448;

            // Update buildings
            foreach (UnderworldBuildingType buildingType in Enum.GetValues<UnderworldBuildingType>())
            {
                if (buildingType == UnderworldBuildingType.None)
                {
                    continue;
                }
                // Building levels sit in consecutive slots ordered by enum value: a type with
                // numeric value 1 reads index 448, value 2 reads 449, and so on.
                Buildings[buildingType].Level = int.Parse(data[buildingOffset + (int) buildingType - 1]);
            }
            // The levels were just parsed, but a missing heart of darkness zeroes them again and
            // leaves units, resources and upgrade data untouched.
            if (Buildings[UnderworldBuildingType.HeartOfDarkness].Level <= 0)
            {
                // HoD missing, disable underworld
                disableUnderworld();
                return;
            }
            IsEnabled = true;

            // Update units
            foreach (UnderworldUnitType unitType in Enum.GetValues<UnderworldUnitType>())
            {
                // Each unit type owns a block of 148 entries starting at 146; a type with numeric
                // value 2 gets the slice from index 294 to the end, and Update reads from the
                // start of that slice.
                int skipEntries = 146 + ((int) unitType - 1) * 148;
                Units[unitType].Update(data[skipEntries..]);
            }

            // Update resources
            Func<string, long> convert = value => SFTools.ConvertToInt64(value);

            // Souls keep their saved amount here, unlike gold and ALU below.
            Resources[UnderworldResourceType.Souls].InBuilding = convert(data[459]);
            Resources[UnderworldResourceType.Souls].MaxInBuilding = convert(data[460]);
            Resources[UnderworldResourceType.Souls].MaxSave = convert(data[461]);
            Resources[UnderworldResourceType.Souls].MaxSaveNext = convert(data[462]);
            Resources[UnderworldResourceType.Souls].PerHour = convert(data[463]);

            // The saved gold amount is zeroed on every tower update; the other gold values come
            // from consecutive slots.
            Resources[UnderworldResourceType.Gold].Saved = 0;
            Resources[UnderworldResourceType.Gold].InBuilding = convert(data[464]);
            Resources[UnderworldResourceType.Gold].MaxInBuilding = convert(data[465]);
            Resources[UnderworldResourceType.Gold].PerHour = convert(data[466]);

            Resources[UnderworldResourceType.ALU].Saved = 0;
            Resources[UnderworldResourceType.ALU].InBuilding = convert(data[473]);
            Resources[UnderworldResourceType.ALU].MaxInBuilding = convert(data[474]);
            // This response gives ALU no hourly rate, so it is set to zero.
            Resources[UnderworldResourceType.ALU].PerHour = 0;

            RessourceTimeStamp = int.Parse(data[467]);
            // The parsed number is cast straight to the enum, so a value with no matching member
            // is still stored.
            BuildingUpgrade = (UnderworldBuildingType) int.Parse(data[468]);
            // Both server timestamps go through the server's local-time conversion, which is the
            // form IsUpgradeFinishable compares against DateTime.Now.
            UpgradeFinish = Account.Server.GetLocalTime(long.Parse(data[469]), 0);
            UpgradeBegan = Account.Server.GetLocalTime(long.Parse(data[470]), 0);
            LureLevel = int.Parse(data[471]);
            LuredToday = int.Parse(data[472]);

            // Not really underworld, but nice to have
            Account.Gladiator = Buildings[UnderworldBuildingType.GladiatorTrainer].Level;
        }

        /// <summary>
        ///     Initiates an attack against another players underworld.
        /// </summary>
        public void Attack(string opponent)
        {
            // The name is first resolved to a full player record, because the fight command is
            // built from the looked-up player.
            var response = Account.Send(new CharacterCommand(opponent));
            var guildPlayer = response.OtherPlayer;
            // When the lookup returns no player, the attack stops with a warning that the
            // favourite may have been renamed.
            if (guildPlayer is null)
            {
                //  Neue Namen fuer den Lieblingsgner in den Favoriteneinstellungen?
                WarnFmt(TorleLix.Properties.Resources.UnderworldFavoriteRenamed, opponent);
                return;
            }

            var target = new GuildPlayer(Account.Server);
            target.UpdateWithOther(guildPlayer);
            // The player ID is copied explicitly after UpdateWithOther.
            target.PlayerID = guildPlayer.PlayerID;
            InfoFmt(TorleLix.Properties.Resources.UnderworldStartFight, target.Name);
            var result = Account.Send(new UnderworldStartPVPCommand(target));
            // A send error and a missing reward each end with a warning and no result message.
            if (result.IsError)
            {
                var message = result.ErrorString;
                Warn("Error attacking " + target.Name + " in the underworld: " + message);
                return;
            }

            var reward = result.FightResponse?.Reward;
            if (reward is null)
            {
                Warn("No valid response after UnderworldAttack");
                return;
            }

            string win = reward.Won ? TorleLix.Properties.Resources.gewonnen : TorleLix.Properties.Resources.verloren;
            string message2 = string.Format(TorleLix.Properties.Resources.Arenaattack, target.Name, win);
            message2 += Environment.NewLine;
            // The reward's XP change is reported as souls gained; mushrooms are appended only when
            // more than zero were won.
            message2 += TorleLix.Properties.Resources.UnderworldSouls + ": " + reward.XPChange.Pretty();
            var mushroomGain = reward.MushChange;
            if (mushroomGain > 0)
            {
                message2 += " (+" + mushroomGain.Pretty() + ")";
            }
            Account.Underworld.Info(message2);
        }

        /// <summary>
        ///     Updates the underworldBuildingPrices from a response where available.
        /// </summary>
        public void UpdateBuildingUpgradePrice(string underworldprice)
        {
            // Reads the first three entries of the given slice as the time, silver and souls cost.
            EnumMap<CostType, long> getPrices(List<string> data)
            {
                return new EnumMap<CostType, long>
                {
                    [CostType.Time] = SFTools.ConvertToInt64(data[0]),
                    [CostType.Silver] = SFTools.ConvertToInt64(data[1]),
                    [CostType.Souls] = SFTools.ConvertToInt64(data[2])
                };
            }

            List<string> underworldpriceList = SFTools.MakeList(underworldprice);

            foreach (UnderworldBuildingType buildingType in Enum.GetValues<UnderworldBuildingType>())
            {
                if (buildingType == UnderworldBuildingType.None)
                {
                    continue;
                }

                // Prices arrive as triples ordered by enum value: a type with numeric value 3
                // reads indices 6, 7 and 8.
                int skipEntries = ((int) buildingType - 1) * 3;
                // The range makes a new list from that index to the end; getPrices looks only at
                // its first three entries.
                Buildings[buildingType].UpgradeCosts = getPrices(underworldpriceList[skipEntries..]);
            }
        }

        /// <summary>
        ///     Updates the undeworldUnitPrices from a response where available.
        /// </summary>
        public void UpdateUnitUpgradePrice(string underworldupgradeprice)
        {
            // Three triples of next level, silver and souls follow in the order goblin, troll,
            // keeper; int.Parse throws on any entry that is not a plain integer.
            var data = SFTools.MakeList(underworldupgradeprice);
            EnumMap<CostType, int> getPrices(int offset)
            {
                return new EnumMap<CostType, int>
                {
                    [CostType.NextLevel] = int.Parse(data[offset]),
                    [CostType.Silver] = int.Parse(data[offset + 1]),
                    [CostType.Souls] = int.Parse(data[offset + 2])
                };
            }

            Units[UnderworldUnitType.Goblin].UpgradeCosts = getPrices(0);
            Units[UnderworldUnitType.Troll].UpgradeCosts = getPrices(3);
            Units[UnderworldUnitType.Keeper].UpgradeCosts = getPrices(6);
        }

        /// <summary>
        ///     Gets the next building type that is not gold pit and can be upgraded.
        /// </summary>
        public UnderworldBuildingType FirstUpgradeableBuildingWithoutGoldPit()
        {
            // Returns the first building the dictionary yields that is not the gold pit and is
            // below level 15, or None when every such building is at level 15 or above.
            return Buildings.Values.FirstOrDefault(b => b.BuildingType != UnderworldBuildingType.GoldPit && b.Level < 15)
                ?.BuildingType ?? UnderworldBuildingType.None;
        }

        /// <summary>
        /// Entries are checked in sequence, so a building can appear several times with rising
        /// target levels and the first unmet entry wins. Once every target is met, the order
        /// setting is switched to Even and saved, and this call returns null; the next call takes
        /// the Even path.
        /// </summary>
        private UnderworldBuilding? GetNextFromBuildOrder(BuildCofig[] order)
        {
            foreach (var (building, level) in order)
            {
                var miniBuilding = Buildings[building];
                if (miniBuilding.Level < level)
                {
                    return miniBuilding;
                }
            }
            Info("Completed meta build order. Switching to even");
            Settings.UnderworldBuildingOrder = BuildingOrder.Even;
            Settings.Save();
            return null;
        }

        public UnderworldBuilding? GetNextBuilding()
        {
            if (Settings.UnderworldBuildingOrder == BuildingOrder.SFTavern)
            {
                return GetNextFromBuildOrder(UnderworldMetaBuildOrders.SfTavern);
            }
            if (Settings.UnderworldBuildingOrder == BuildingOrder.TunyGhost)
            {
                return GetNextFromBuildOrder(UnderworldMetaBuildOrders.TunyGhost);
            }
            if (Settings.UnderworldBuildingOrder == BuildingOrder.Custom)
            {
                var prioList = Settings.UnderworldOrderPriority;
                // Among buildings that pass the custom checks, the one listed earliest in the
                // priority list wins; the filter already requires membership, so IndexOf is never
                // -1 here.
                var b = Buildings.Values.Where(t => IsBuildingUpgradeAvailable(t, true)).MinBy(t => prioList.IndexOf(t.BuildingType));
                if (b != null)
                    return b;

                Info(TorleLix.Properties.Resources.CustomOrderFinished);
                // Unlike the meta orders, this switch is not saved, and the method falls through
                // to the Even selection in the same call.
                Settings.UnderworldBuildingOrder = BuildingOrder.Even;
            }
            // Any other order value selects nothing.
            if (Settings.UnderworldBuildingOrder != BuildingOrder.Even)
            {
                return null;
            }
            // Even order picks the lowest level and breaks ties by the cheaper silver cost: from
            // level 4 at 1000, level 4 at 800 and level 5 at 100, it takes the level 4 building
            // costing 800.
            return Buildings.Values
                .Where(t => IsBuildingUpgradeAvailable(t, false))
                .MinBy(t => (t.Level, t.UpgradeCosts[CostType.Silver]));
        }

        private bool IsBuildingUpgradeAvailable(UnderworldBuilding building, bool forCustomOrder)
        {
            var type = building.BuildingType;
            // While the mandatory list has entries, the custom order may choose only its last
            // type.
            if (forCustomOrder && MandatoryUpgrades.Count > 0 && type != MandatoryUpgrades.Last())
            {
                return false;
            }
            if (!building.IsUpgradable(false, true, true, false))
            {
                return false;
            }
            var settings = Account.Settings;
            // The custom order also skips buildings that are not in the priority list.
            if (forCustomOrder && !settings.UnderworldOrderPriority.Contains(type))
            {
                return false;
            }
            // When this setting is on, buildings that map to a recruitable unit type are excluded
            // from both orders.
            if (settings.IgnoreUnderworldUnitBuildings)
            {
                var unitType = type.RecruitableUnitType();
                if (unitType != null)
                {
                    // We only want to upgrade "normal" buildings
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Configuration for a single building upgrade in the builtin meta build orders of the Underworld
    /// </summary>
    /// <param name="Building">Building to upgrade</param>
    /// <param name="Level">Level to reach</param>
    internal sealed record BuildCofig(UnderworldBuildingType Building, int Level);
}
