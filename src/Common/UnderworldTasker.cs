/*
 * Automates an account's underworld: it gathers resources on a timer, picks lure targets to
 * attack, upgrades buildings and upgrades units. Each public method is its own entry point and
 * returns early when the underworld is disabled or its setting is off. CollectResources and
 * DoLures keep their own next-check timestamps in instance fields, so calling them repeatedly does
 * nothing until their delay has passed. Gold gathering can be held back before a scheduled gold
 * event; the static ShouldHoldGoldPit makes that call from the pit's fill rate and capacity alone.
 * CollectResources and DoBuildingUpgrade both finish a finishable upgrade before doing anything
 * else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static TorleLix.Common.SFTools;

namespace TorleLix.Common
{
    public sealed class UnderworldTasker : Tasker
    {
        private Account account;

        public UnderworldTasker(Account acc) : base(acc, LogSource.Underworld) => account = acc;
        /// <summary>
        /// Both timestamps start at MinValue, so the first call to each method passes its throttle
        /// check.
        /// </summary>
        private DateTime NextResourceCheck = DateTime.MinValue;
        private DateTime NextUnderworldLureCheck = DateTime.MinValue;

        /// <summary>
        /// Reads through the account on every access, so it always reflects the account's current
        /// Underworld object.
        /// </summary>
        private Underworld Underworld => account.Underworld;

        public void CollectResources()
        {
            if (Settings.GatherUnderworldItems == UnderworldResourceType.None)
            {
                return;
            }

            if (!Underworld.IsEnabled)
            {
                return;
            }

            DateTime now = DateTime.Now;
            if (NextResourceCheck > now)
            {
                return;
            }

            TimeSpan stopFrom = Settings.UnderworldGatherStopFrom;
            TimeSpan stopUntil = Settings.UnderworldGatherStopUntil;
            // The quiet window returns before the timer is advanced, so every call during the
            // window repeats this check until the window ends.
            if (now.TimeOfDay.isTimeBetween(stopFrom, stopUntil))
            {
                return;
            }

            double CollectTimeMs = Settings.GatherUnderworldTime.TotalMilliseconds;
            // A zero interval turns gathering off entirely; like the quiet window, it leaves
            // NextResourceCheck unchanged.
            if (CollectTimeMs == 0)
            {
                return;
            }

            // The interval is clamped to at least one minute: a 30 s setting becomes 60000 ms. The
            // timer is moved forward before anything is gathered, so a failed gather is not
            // retried until the next interval.
            CollectTimeMs = Math.Max(CollectTimeMs, 60000);
            NextResourceCheck = now.AddMilliseconds(CollectTimeMs);

            if (Underworld.IsUpgradeFinishable())
            {
                Underworld.Buildings[Underworld.BuildingUpgrade].FinishUpgrade();
            }

            // GetFlags splits the combined setting into single flags and drops None, and each
            // chosen resource is then gathered in turn.
            foreach (UnderworldResourceType resourceType in Settings.GatherUnderworldItems.GetFlags<UnderworldResourceType>().Where(f => f != UnderworldResourceType.None))
            {
                // Skip gold collection if an event is scheduled to start soon
                // (so bonus gold can fill the pit before we empty it).
                if (resourceType == UnderworldResourceType.Gold && ShouldHoldGoldForEvent())
                {
                    continue;
                }

                Underworld.Resources[resourceType].Gather();
            }
        }

        /// <summary>
        /// Returns true only when event awareness is on, the gold event is not already running, a
        /// next event is scheduled, and the timing check says to hold.
        /// </summary>
        private bool ShouldHoldGoldForEvent()
        {
            if (!Settings.UnderworldGatherEventAware)
                return false;

            // While the Glorious Gold Galore event is active, gather normally
            if (account.EventEffects.HasFlag(EventEffect.GloriousGoldGalore))
                return false;

            // The next event is looked up relative to server time, not local time.
            DateTime now = account.Server.CurrentTime;

            EventSchedule.ScheduledEvent nextEvent =
                EventSchedule.GetNextEvent(EventEffect.GloriousGoldGalore, now);
            if (nextEvent == null)
                return false;

            UnderworldResource goldPit = Underworld.Resources[UnderworldResourceType.Gold];
            if (ShouldHoldGoldPit(nextEvent.StartDate, goldPit.PerHour, goldPit.MaxInBuilding, now))
            {
                Info($"Holding gold pit for event at {nextEvent.StartDate:g}. Pit full in ~{goldPit.BuildingFullDate:dd\\:hh\\:mm} (dd:hh:mm)");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decides whether the gold pit should be held (not gathered) because an event
        /// that bonuses gold (Glorious Gold Galore) is scheduled to start soon enough
        /// that filling the pit is more valuable than collecting now.
        /// </summary>
        public static bool ShouldHoldGoldPit(DateTime eventStart, double perHour, double maxInBuilding, DateTime now)
        {
            // Non-positive rates or capacities mean the pit never fills, and this check also keeps
            // the division below from dividing by zero.
            if (perHour <= 0 || maxInBuilding <= 0)
                return false;

            // Event already past – gather normally
            if (eventStart <= now)
                return false;

            // Hours needed to fill the pit to max
            double hoursNeeded = maxInBuilding / perHour;

            // Worked example: 50 per hour and a capacity of 600 need 12 hours, so an event at
            // 20:00 gives a deadline of 08:00. At 09:00 this returns true; at 07:00 it returns
            // false.
            DateTime emptyDeadline = eventStart - TimeSpan.FromHours(hoursNeeded);

            // Hold once the event is closer than the time the pit needs to fill
            return now >= emptyDeadline;
        }

        public void DoLures()
        {
            if (!Underworld.IsEnabled)
                return;

            if (Settings.UnderworldAttacks == UnderworldAttackMode.None)
                return;

            DateTime now = DateTime.Now;
            if (NextUnderworldLureCheck > now)
                return;

            // The next check is rescheduled before the exits below, so a spent lure quota, an
            // empty army or no chosen target also wait out this delay.
            NextUnderworldLureCheck = now.AddMinutesRandom(2, 5);

            if (Underworld.LuredToday >= Underworld.MaxLures)
                return;

            // do nothing when there are no units
            if (Enum.GetValues<UnderworldUnitType>().All(typ => Underworld.Units[typ].Count <= 0))
                return;

            // Stays empty for attack modes other than Suggestions and Favorized, and the method
            // then returns at the empty-name check.
            string name = "";

            if (Settings.UnderworldAttacks == UnderworldAttackMode.Suggestions)
            {
                // The first hall-of-fame request must succeed and report an UnderworldRank;
                // otherwise the method warns and backs off for 30 to 35 minutes.
                if (account.Send(new HallOfFameCharacterCommand(-4, 0, 0)) is not
                    {
                        IsError: false, UnderworldRank: int newRank
                    })
                {
                    Warn(TorleLix.Properties.Resources.UnderworldSuggestionError);
                    NextUnderworldLureCheck = now.AddMinutesRandom(30, 35);
                    return;
                }

                // Asks for players around that rank, and an empty or missing list takes the same
                // back-off.
                if (account.Send(new HallOfFameCharacterCommand(newRank, 15, 15)).OtherPlayerHoF is not
                    { Count: > 0 } potentialPlayers)
                {
                    Warn(TorleLix.Properties.Resources.UnderworldSuggestionError);
                    NextUnderworldLureCheck = now.AddMinutesRandom(30, 35);
                    return;
                }

                // Try to find the exact character the game suggested (by rank).
                // If not found in the fetched list, fall back to the first result.
                name = potentialPlayers.FirstOrDefault(p => p.Rank == newRank)?.Name
                    ?? potentialPlayers[0].Name;
            }

            if (Settings.UnderworldAttacks == UnderworldAttackMode.Favorized)
            {
                // With one favorite, that name is reused on every call and never removed. With
                // several, the last one is taken and the shortened list is saved back: [A,B,C]
                // gives C and leaves [A,B], then B, then A from then on.
                var favorites = Settings.UnderworldAttackFavoriteChars.ToList();
                if (favorites.Count == 1)
                {
                    name = favorites[0];
                }
                else if (favorites.Count > 1)
                {
                    name = favorites.Last();
                    favorites.Remove(name);
                    Settings.UnderworldAttackFavoriteChars = favorites.ToArray();
                }
            }

            if (string.IsNullOrEmpty(name))
                return;

            // the game suggested self-attack: try again later
            if (name.Equals(account.Name, StringComparison.OrdinalIgnoreCase))
            {
                Debug("The game apparently suggested attacking yourself.");
                Warn(TorleLix.Properties.Resources.UnderworldSuggestionError);
                NextUnderworldLureCheck = now.AddMinutesRandom(30, 35);
                return;
            }

            Underworld.Attack(name);
        }

        public void DoBuildingUpgrade()
        {
            void doUpgrade(UnderworldBuilding building)
            {
                if (!building.StartUpgrade())
                {
                    return;
                }

                if (Settings.UnderworldBuildingOrder == BuildingOrder.Custom)
                {
                    Settings.UnderworldOrderPriority.Remove(building.BuildingType);
                }
            }

            // Clearing first means a savings goal only exists while this call sets it again in the
            // GoldMissing branch below.
            account.ClearSavings(MoneyUsage.UnderworldBuilding);

            // we have to clear in case it ended
            if (!Settings.UpgradeUnderworldBuilding || !Underworld.IsEnabled)
            {
                return;
            }

            if (Underworld.IsUpgradeFinishable())
            {
                Underworld.Buildings[Underworld.BuildingUpgrade].FinishUpgrade();
            }

            UnderworldBuilding? building = Underworld.GetNextBuilding();
            if (building is null)
            {
                return;
            }

            // If the chosen building needs another building first, that prerequisite building is
            // upgraded instead.
            UnderworldBuildingType missingPreReq = building.RemainingBuildingPrerequisites();
            if (missingPreReq != UnderworldBuildingType.None)
            {
                building = Underworld.Buildings[missingPreReq];
            }

            BuildingUpgradeRequirements missingRequirement =
                building.GetMissingUpgradeRequirement(includeExpandFinishCheck: true, includeGold: true, includeRes: true);
            if (missingRequirement == BuildingUpgradeRequirements.GoldMissing)
            {
                // Silver is divided by 100 to get gold, so 12345 silver is saved as 123.45 gold.
                double silveramount = building.UpgradeCosts[CostType.Silver] / 100d;
                account.SaveMoney(MoneyUsage.UnderworldBuilding, silveramount, string.Format(TorleLix.Properties.Resources.LogSavingForBuildingUpgrade, silveramount, building.BuildingType.ToString()));
                return;
            }

            if (missingRequirement == BuildingUpgradeRequirements.ResourcesMissing)
            {
                UnderworldResource souls = Underworld.Resources[UnderworldResourceType.Souls];
                // Bulk is how many souls one gather could move into storage: the smaller of what
                // is in the building and the space left. For example, 300 in the building, MaxSave
                // 1000 and Saved 800 give 200, so a cost of 950 is met by gathering and a cost of
                // 1100 is not.
                long bulk = Math.Min((long)souls.CurrentInBuilding, souls.MaxSave - souls.Saved);
                if (building.UpgradeCosts[CostType.Souls] > souls.Saved + bulk)
                {
                    // not enough resources saved, and not enough resources ready
                    return;
                }
                souls.Gather();
            }

            // Resources are left out of this check because the souls were handled just above.
            if (!building.IsUpgradable(includeRes: false))
            {
                return;
            }

            // ALUs should not factor into the solved upgrade time. Because ALUs accumulate
            // during remaining build time, they would always prevent the desired confirmation timing,
            // which would be undesirable in the planning phase.
            UnderworldResource alus = Underworld.Resources[UnderworldResourceType.ALU];
            if (building.BuildingType == UnderworldBuildingType.TimeMachine && alus.InBuilding > 0)
            {
                // Gather instead of SetResourcesAtUpgradeCompletion, because ALUs may
                // accumulate after planning and cause a slight deficit when finishing the upgrade
                // in town
                alus.Gather();
            }

            doUpgrade(building);
        }

        public void DoUnitUpgrades()
        {
            if (!Underworld.IsEnabled)
            {
                return;
            }

            // Only unit groups whose upgrade setting is on and whose producing building has been
            // built (level above zero) are considered.
            var upgradeables = Underworld.Units.Values
                .Where(units =>
                {
                    var unitType = units.UnitType;
                    bool checkSetting = unitType switch
                    {
                        UnderworldUnitType.Goblin => Settings.UnderworldUpgradeGoblin,
                        UnderworldUnitType.Troll => Settings.UnderworldUpgradeTroll,
                        UnderworldUnitType.Keeper => Settings.UnderworldUpgradeKeeper,
                    };
                    return checkSetting && (Underworld.Buildings[unitType.ProducingBuilding()].Level > 0);
                })
                .ToList();

            // Makes at most 10 upgrades per call. Each pass picks the group with the fewest
            // upgraded units, which spreads upgrades across groups. It stops when no group is
            // left, the cost can't be paid, or paying would drop saved souls below the keep
            // threshold: with 5000 saved, a cost of 1200 and a keep of 4000, 3800 is below 4000
            // and the loop stops.
            for (int i = 0; i < 10; i++)
            {
                UnderworldUnits? units = upgradeables.MinBy(a => a.UpgradedAmount);
                if (units is null ||
                    !units.CanBeUpgraded() ||
                    Underworld.Resources[UnderworldResourceType.Souls].Saved - units.UpgradeCosts[CostType.Souls] < Settings.UnderworldUpgradeUnitsKeepSouls)
                {
                    break;
                }

                // A failed upgrade ends the whole call instead of trying another group.
                if (!units.Upgrade())
                {
                    Warn("Could not upgrade " + units.UnitType.ToLocalizedString());
                    return;
                }

                // Pauses with SleepRandom between consecutive upgrade requests.
                SleepRandom(600, 1200);
            }
        }

    }
}
