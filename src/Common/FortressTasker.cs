/*
 * Runs an account's fortress automatically: it attacks the current fortress opponent, gathers
 * resources, trains and upgrades units, upgrades buildings and runs gem searches. The public Do
 * and Collect methods are meant to be called again and again. Three private timestamps
 * (NextAttackCheck, NextCounterattackCheck, NextResourceCheck) decide whether a call does any
 * work, and setting one to default makes the next call act at once. An attack goes from
 * GetCurrentOpponent through EvaluateAttackAgainst, which returns a soldier count or null, to
 * Fortress.Attack. When the opponent can't be beaten, DoAttack falls back to counterattack mails
 * or to AttemptAttackReroll.
 */
using System;
using System.Linq;
using TorleLix.Properties;
using static TorleLix.Common.Settings;

namespace TorleLix.Common;

public sealed class FortressTasker(Account adc) : Tasker(adc, LogSource.Account)
{
    private Fortress Fortress => adc.Fortress;

    /// <summary>
    /// Only soldier units are counted for attack decisions. Archer and mage units are only trained
    /// and upgraded here.
    /// </summary>
    private FortressUnits Soldiers => Fortress.Units[FortressUnitType.Soldier];

    /// <summary>
    /// DoAttack does no work before this time. The default value is always in the past, so
    /// assigning default makes the next call evaluate at once.
    /// </summary>
    private DateTime NextAttackCheck;
    /// <summary>
    /// Limits how often the mailbox is scanned for counterattack targets, separately from the
    /// general attack timer.
    /// </summary>
    private DateTime NextCounterattackCheck;
    /// <summary>
    /// CollectResources does no work before this time.
    /// </summary>
    private DateTime NextResourceCheck;

    public void DoAttack()
    {
        if (!Settings.FortressAttacks)
            return;
        var now = DateTime.Now;
        if (NextAttackCheck > now)
            return;
        // The next check is scheduled 30 to 120 seconds ahead before any early exit, so every
        // failed precondition below still waits that long.
        NextAttackCheck = now.AddSecondsRandom(30, 120);


        if (Soldiers.Count == 0)
            return;

        // With losing on one soldier enabled, the attack stops while the count is at or below the
        // minimum. With a minimum of 5, a count of 5 returns here and a count of 6 continues.
        if (Settings.FortressAttackLooseWith1Soldier &&
            Settings.FortressAttackLooseWith1SoldierMinSoldiers >= Soldiers.Count)
            return;

        // The minimum starting strength is a percent of MaxCount. With MaxCount 40 and a setting
        // of 50, fewer than 20 soldiers stops here.
        if (Soldiers.Count <
            Soldiers.MaxCount * (Settings.FortressAttacksMinStartSoldiers / 100d))
            return;

        adc.update();

        var opponent = GetCurrentOpponent();
        if (opponent == null)
        {
            // With no opponent found, this waits a full hour instead of the random 30 to 120
            // seconds.
            NextAttackCheck = now + TimeSpan.FromHours(1);
            return;
        }

        var canWin = EvaluateAttackAgainst(opponent);
        if (canWin is { } desiredAttackingSoldersCount)
        {
            // A positive value is how many soldiers are missing for the desired attack.
            var attackingSoldersAdvice = desiredAttackingSoldersCount - Soldiers.Count;
            if (attackingSoldersAdvice > 0)
            {
                // Each missing soldier is assumed to take 10 minutes. A training start more than
                // 10 minutes old is replaced by now. Example: training began 3 minutes ago and 2
                // soldiers are missing, so the next check is the start plus 1 plus 20 minutes,
                // which is 18 minutes from now.
                var soldierTrainingTime = TimeSpan.FromMinutes(10);
                var cooldownStart = Soldiers.TrainingBegan;
                if (cooldownStart < now - soldierTrainingTime)
                    cooldownStart = now;
                NextAttackCheck = cooldownStart + TimeSpan.FromMinutes(1) +
                                  attackingSoldersAdvice * soldierTrainingTime;
            }
            else
            {
                Fortress.Attack(desiredAttackingSoldersCount, opponent.Name, opponent.PossibleResources);
                // After attacking, the next call evaluates again right away.
                NextAttackCheck = default;
            }
        }
        else
        {
            // Once FortressNextFreeEnemyDate has passed, the enemy is rerolled and checked again
            // on the next call.
            if (Fortress.FortressNextFreeEnemyDate < now)
            {
                Fortress.RerollEnemy(false);
                NextAttackCheck = default;
            }
            else
            {
                // The combat log is used only when its setting is on and its own 60 to 90 minute
                // timer has run out. Otherwise this goes straight to the fallback.
                if (!Fortress.Account.Settings.FortressAttackUseCombatlogForReroll ||
                    NextCounterattackCheck > now)
                {
                    AttemptAttackReroll(opponent);
                    return;
                }

                NextCounterattackCheck = now.AddMinutesRandom(60, 90);
                var counterattackMails = adc.Mailbox.GetPossibleCounterattacks();
                foreach (var mail in counterattackMails)
                {
                    var counterattackName = mail.Sender.Name;
                    // The current opponent was already judged unbeatable above.
                    if (counterattackName == opponent.Name)
                        continue;
                    var response = adc.Send(new CharacterCommand(counterattackName));

                    // A failed lookup stops the whole scan and falls back to a reroll. A missing
                    // player only skips that mail.
                    if (response.IsError)
                    {
                        Error("Could not look at counterattackable enemy: " + counterattackName + " => " +
                                 response.ErrorString);
                        AttemptAttackReroll(opponent);
                        return;
                    }

                    if (response.OtherPlayer == null)
                    {
                        Warn("Could not look at counterattackable enemy: " + counterattackName + " => Invalid player");

                        continue;
                    }

                    if (EvaluateAttackAgainst(response.OtherPlayer) is not { } soldiers)
                    {
                        // Waits a random 250 to 750 ms between candidate lookups.
                        SFTools.SleepRandom(250, 750);
                        continue;
                    }

                    // Before attacking, the enemy is switched to the mail's sender using the mail
                    // index. If that fails, the method returns, and NextAttackCheck keeps the
                    // delay set at the start.
                    var attackerApproach = adc.Send(new FortressRerollEnemyCommand(false, mail.Index));
                    if (attackerApproach.IsError)
                    {
                        Error("Could not reroll opponent to: " + counterattackName + " => " + attackerApproach.ErrorString);
                        return;
                    }

                    opponent = response.OtherPlayer;
                    Fortress.Attack(soldiers, opponent.Name, opponent.PossibleResources);
                    // DateTime.Now is used rather than now because the lookups in this loop took
                    // time.
                    NextAttackCheck = DateTime.Now.AddSecondsRandom(10, 40);
                    NextCounterattackCheck = default;
                    return;
                }

                // No mail gave a beatable, reachable opponent.
                AttemptAttackReroll(opponent);
            }
        }
    }

    /// <summary>
    /// Handles an opponent that can't be beaten. With losing on one soldier enabled and the minimum
    /// count reached, it attacks with one soldier and rechecks at once. Otherwise it waits until
    /// the free reroll date plus 10 to 40 seconds.
    /// </summary>
    private void AttemptAttackReroll(OtherPlayer opponent)
    {
        if (Settings.FortressAttackLooseWith1Soldier &&
            Soldiers.Count >= Settings.FortressAttackLooseWith1SoldierMinSoldiers
           )
        {
            Fortress.Attack(1, opponent.Name, opponent.PossibleResources);
            NextAttackCheck = default;
        }
        else
        {
            NextAttackCheck = Fortress.FortressNextFreeEnemyDate.AddSecondsRandom(10, 40);
        }
    }

    /// <summary>
    /// Looks up the fortress enemy by its id, with at most two attempts. A player-not-found error
    /// rerolls and tries again. Any other error, or a response without OtherPlayer, gives null. Two
    /// not-found results in a row also give null.
    /// </summary>
    private OtherPlayer GetCurrentOpponent()
    {
        for (var i = 0; i < 2; i++)
        {
            // An id of 0 means there is no enemy to look up, so a reroll is tried first.
            if (Fortress.FortressNextEnemyId == 0)
            {
                //At least attempt once to get to a valid opponent though.
                Fortress.RerollEnemy(false);
            }

            var name = Fortress.FortressNextEnemyId.ToString();
            var response = adc.Send(new CharacterCommand(name));
            if (response.ErrorType == ResponseType.ERR_LOGIN_FAILED_OR_PLAYERNOTFOUND)
            {
                Fortress.RerollEnemy(false);
                continue;
            }

            if (response.IsError)
            {
                Error($"Error looking at fortress opponent: {response.ErrorType}");
                return null;
            }


            if (response.OtherPlayer != null)
                return response.OtherPlayer;

            Error("Fortress Response does not contain OtherPlayer");
            return null;
        }

        return null;
    }

    /// <summary>
    /// Returns how many soldiers to attack with, or null when the attack should not happen. The
    /// checks run in order: own bot accounts, OneSoldier mode, missing loot, loot worth and minimum
    /// share, more than 100% of capacity, mage-only defenders, and the configured maximum percent.
    /// </summary>
    public int? EvaluateAttackAgainst(OtherPlayer opponent)
    {
        // Never attacks a character that this bot runs on the same server.
        if (Bot.CurrentBot.ThreadSafeAccounts.Any(a => a.Name == opponent.Name && a.Server == adc.Server))
            return null;

        // OneSoldier mode only targets opponents whose SoldierAdvice is at most 1.
        if (Settings.FortressAttackType == FortressAttackType.OneSoldier &&
            opponent.SoldierAdvice > 1)
        {
            return null;
        }

        var soldierBoost = Settings.FortressAttackSoldierPercentModifier;
        // Example: advice 10 and modifier 20 give ceil(8.0) = 8 for LessSoldiers and ceil(12.0) =
        // 12 for MoreSoldiers.
        var attemptingSoldiers = Settings.FortressAttackType switch
        {
            FortressAttackType.LessSoldiers => (int)Math.Ceiling(opponent.SoldierAdvice * (1 - (soldierBoost / 100d))),
            FortressAttackType.MoreSoldiers => (int)Math.Ceiling(opponent.SoldierAdvice * (1 + (soldierBoost / 100d))),
            FortressAttackType.OneSoldier => 1,
            FortressAttackType.Normal => opponent.SoldierAdvice
        };

        // Makes sure at least one soldier is sent, for example when the advice is 0.
        attemptingSoldiers = int.Max(attemptingSoldiers, 1);

        var loot = opponent.PossibleResources;
        if (loot == null)
            return null;
        if (Settings.FortressAttacksOnlyIfWorth)
        {
            (CostType CostsType, FortressResourceType ResourceType, int MinResourcesSetting)[] relations =
            [
                (CostType.Wood, FortressResourceType.Wood, Settings.FortressAttacksMinResourcesWood),
                (CostType.Stone, FortressResourceType.Stone, Settings.FortressAttacksMinResourcesStone)
            ];
            // The training cost of the sent soldiers must not exceed the loot for wood or stone.
            // For example, 8 soldiers at 50 wood each cost 400, which is more than a loot of 300,
            // so the attack is rejected.
            if (relations.Any(a => attemptingSoldiers * Soldiers.TrainingCosts[a.CostsType] > loot[a.CostsType]))
                return null;
            // The loot must reach the set percent of own storage. A minimum of 10 with MaxSave
            // 10000 and loot 800 gives 0.08 < 0.10, so the attack is rejected.
            if (Settings.FortressAttacksMinResourcesEnable &&
                relations.Any(a => a.MinResourcesSetting / 100d >
                                   (double)loot[a.CostsType] /
                                   Fortress.Resources[a.ResourceType].MaxSave)
               )
                return null;
        }

        // The percent of soldier capacity needed, rounded up. For example, 8 of 30 gives 26.67,
        // which becomes 27. Above 100 the attack can't be fielded at all.
        var requiredSoldierMaxRatio =
            (int)Math.Ceiling(attemptingSoldiers / ((float)Soldiers.MaxCount) * 100d);
        if (requiredSoldierMaxRatio > 100)
            return null;

        //Combating team with only mages against team with archers is inefficient
        if (opponent is { FortressArcherCount: 0, FortressMageCount: > 0 })
        {
            return null;
        }

        if (requiredSoldierMaxRatio > Settings.FortressAttacksMaxSoldiers)
            return null;

        return attemptingSoldiers;
    }

    /// <summary>
    /// Gathers the configured resource types at most once per GatherFortressTime. Only characters
    /// of level 25 or higher and times outside the stop hours qualify. An interval of 0 turns
    /// gathering off, and a shorter interval is raised to one minute.
    /// </summary>
    public void CollectResources()
    {
        if (Settings.GatherFortressItems == FortressResourceType.None)
            return;
        if (adc.Level < 25)
            return;
        if (!IsFortressCollectTime())
            return;
        var now = DateTime.Now;
        if (NextResourceCheck > now)
            return;

        var gatherFrequencyInMilliseconds = Settings.GatherFortressTime.TotalMilliseconds;
        if (gatherFrequencyInMilliseconds == 0)
            return;
        gatherFrequencyInMilliseconds = Math.Max(gatherFrequencyInMilliseconds, 1000 * 60);
        // The next time is set before the work is done, so failed gathers also wait the full
        // interval.
        NextResourceCheck = now.AddMilliseconds(gatherFrequencyInMilliseconds);

        // A finished building upgrade is completed first, so its building can be gathered from
        // again.
        if (Fortress.IsUpgradeFinishable())
        {
            Fortress.Buildings[Fortress.CurrentBuildingUpgrade].FinishUpgrade(false);
        }

        // Splits the flag setting into single resource types and leaves out the empty flag.
        foreach (var fortressResourceType in Settings.GatherFortressItems.GetFlags<FortressResourceType>().Where(f => f != 0))
        {
            var producingBuildingNullable = fortressResourceType.ProducingBuilding();
            if (producingBuildingNullable is not { } producingBuilding)
                continue;
            var buildingOfResource = Fortress.Buildings[producingBuilding];
            if (buildingOfResource.Level <= 0)
                continue;
            // Skips gathering while an upgrade is still finishable, for example when completing it
            // above failed.
            if (Fortress.IsUpgradeFinishable())
                continue;
            if (Fortress.CurrentBuildingUpgrade == buildingOfResource.BuildingType)
                continue;
            // Academy experience may be held back for a coming XP event.
            if (fortressResourceType == FortressResourceType.Experience && ShouldHoldAcademyForEvent())
                continue;
            Fortress.Resources[fortressResourceType].Gather();
        }

        if (Fortress.IsGemSearchFinishable()) //If all went well, we started a search
        {
            Fortress.GetGemMine().FinishSearch(false, true);
        }
    }

    /// <summary>
    /// Holds academy XP only when event awareness is on, no exceptional XP event is active now, and
    /// one is scheduled. The server's current time is used, not local time.
    /// </summary>
    private bool ShouldHoldAcademyForEvent()
    {
        if (!Settings.FortressGatherEventAware)
            return false;
        if (adc.EventEffects.HasFlag(EventEffect.ExceptionalXpEvent))
            return false;

        var now = adc.Server.CurrentTime;
        var nextEvent = EventSchedule.GetNextEvent(EventEffect.ExceptionalXpEvent, now);
        if (nextEvent == null)
            return false;

        var academyLevel = Fortress.Buildings[FortressBuildingType.Academy].Level;
        if (ShouldHoldAcademy(
                nextEvent.StartDate,
                academyLevel,
                now))
        {
            Info($"Holding academy XP for event at {nextEvent.StartDate:g}. " +
                    $"Academy level {academyLevel}");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether academy XP should be held for an upcoming XP event.
    /// </summary>
    /// <param name="eventStart">Event start time</param>
    /// <param name="academyLevel">Academy building level</param>
    /// <param name="now">Current server time</param>
    /// <returns>True if XP should be held</returns>
    public static bool ShouldHoldAcademy(
        DateTime eventStart,
        int academyLevel,
        DateTime now)
    {
        // How long before the event start the hold begins, by academy level. Level 0, negative
        // levels and levels above 20 give zero, so the academy is never held.
        var minNeeded = academyLevel switch
        {
            1 => new TimeSpan(1, 0, 0),
            2 => new TimeSpan(1, 6, 0),
            3 => new TimeSpan(1, 12, 0),
            4 => new TimeSpan(1, 18, 0),
            5 => new TimeSpan(1, 24, 0),
            6 => new TimeSpan(1, 30, 0),
            7 => new TimeSpan(1, 36, 0),
            8 => new TimeSpan(2, 0, 0),
            9 => new TimeSpan(2, 24, 0),
            10 => new TimeSpan(3, 12, 0),
            11 => new TimeSpan(4, 0, 0),
            12 => new TimeSpan(4, 48, 0),
            13 => new TimeSpan(6, 24, 0),
            14 => new TimeSpan(8, 0, 0),
            15 => new TimeSpan(9, 36, 0),
            16 => new TimeSpan(10, 0, 0),
            17 => new TimeSpan(10, 24, 0),
            18 => new TimeSpan(10, 48, 0),
            19 => new TimeSpan(11, 0, 0),
            20 => new TimeSpan(12, 0, 0),
            _ => TimeSpan.Zero
        };


        if (eventStart <= now)
            return false; // Event already started

        if (minNeeded == TimeSpan.Zero)
            return false; // No academy or unknown level

        // Example: an event at 18:00 and academy level 10 give a hold from 14:48. At 15:00 this
        // returns true, and at 14:00 it returns false.
        var holdUntil = eventStart - minNeeded;
        return now >= holdUntil;
    }

    /// <summary>
    /// Unit upgrades wait while the Forge itself is being upgraded. Lower-level units go first, and
    /// the loop stops at the first failed upgrade so later units are not tried on the same call.
    /// </summary>
    public void DoUnitUpgrade()
    {
        if (Fortress.CurrentBuildingUpgrade == FortressBuildingType.Forge)
            return;
        foreach (var unit in Fortress.Units.Values.OrderBy(a => a.Level))
        {
            var doUpgrade = unit.UnitType switch
            {
                FortressUnitType.Soldier => Settings.UpgradeFortressSoldier,
                FortressUnitType.Magicians => Settings.UpgradeFortressMagician,
                FortressUnitType.Archer => Settings.UpgradeFortressArcher
            };
            if (doUpgrade && unit.CanBeUpgraded() && unit.Upgrade().IsError)
                break;
        }
    }

    /// <summary>
    /// Training is allowed only if it is enabled for the type, the unit's training building is not
    /// being upgraded, there is room after counting units already in training, and the resources
    /// suffice.
    /// </summary>
    private bool IsTrainPossible(FortressUnits units)
    {
        var trainingEnabled = units.UnitType switch
        {
            FortressUnitType.Archer => Settings.BuildFortressArcher,
            FortressUnitType.Magicians => Settings.BuildFortressMagicians,
            FortressUnitType.Soldier => Settings.BuildFortressSoldier
        };
        if (!trainingEnabled)
            return false;
        var trainingsBuilding = units.UnitType.TrainingsBuilding();
        if (Fortress.CurrentBuildingUpgrade == trainingsBuilding)
            return false;
        if (units.Count + units.InTraining >= units.MaxCount)
            return false;
        return units.CanBeTrained();
    }

    /// <summary>
    /// Trains units, lowest level first, and stops at the first failed training command.
    /// </summary>
    public void DoUnitTraining()
    {
        var currentUpgradeBuilding = Fortress.GetNextBuilding()?.BuildingType;
        foreach (var unit in Fortress.Units.Values.OrderBy(a => a.Level))
        {
            if (!IsTrainPossible(unit))
                continue;
            var slots = unit.AvailableTrainingSlots();
            var trainingBuilding = unit.UnitType.TrainingsBuilding();
            if (Settings.UpgradeFortressBuilding &&
                currentUpgradeBuilding == trainingBuilding)
            {
                // When the next building to upgrade is the unit's training building, only as many
                // units are queued as 10-minute blocks fit before UpgradeFinish, minus units
                // already in training. For example, 35 minutes left and 1 in training give 3 - 1 =
                // 2 slots. A past UpgradeFinish gives a negative value and no training.
                slots = (int)((Fortress.UpgradeFinish - DateTime.Now).TotalMinutes / 10.0) - unit.InTraining;
                slots = int.Min(slots, unit.AvailableTrainingSlots());
            }

            if (slots <= 0)
                continue;
            var response = unit.Train(slots);
            if (response.IsError)
                break;
        }
    }

    /// <summary>
    /// The group bonus can be preferred only if the Fortress, Wooder and Stoner are all built, the
    /// group bonus is below its maximum level and affordable, and its level does not exceed the
    /// candidate's. A null candidate always lets it be preferred.
    /// </summary>
    private bool CanPreferGroupOver(FortressBuilding building)
    {
        var buildings = Fortress.Buildings;
        if
            (buildings[FortressBuildingType.Fortress].Level < 1)
            return false;
        if
            (buildings[FortressBuildingType.Wooder].Level < 1)
            return false;
        if
            (buildings[FortressBuildingType.Stoner].Level < 1)
            return false;
        var groupBonus = buildings[FortressBuildingType.GroupBonus];
        if (groupBonus.IsMaxLevel())
            return false;
        var bonusCost = groupBonus.UpgradeCosts;
        if (!Fortress.CanAffordResources(bonusCost, 1, true))
            return false;
        if (building is null)
            return true;
        return groupBonus.Level <= building.Level;
    }

    /// <summary>
    /// A custom order entry is removed only after the upgrade actually started.
    /// </summary>
    private void UpgradeBuilding(FortressBuilding building)
    {
        if (!building.StartUpgrade())
            return;
        if (Settings.FortressBuildingOrder != BuildingOrder.Custom)
            return;
        RemoveFromCustomOrder(Settings, building.BuildingType);
    }

    /// <summary>
    /// Removes the building only when it is the first entry of the custom order, then writes the
    /// list back and saves the settings.
    /// </summary>
    internal static void RemoveFromCustomOrder(Settings settings, FortressBuildingType buildingType)
    {
        var customOrder = settings.FortressOrderPriority;
        if (customOrder.Count == 0 ||
            customOrder[0] != buildingType)
            return;
        customOrder.RemoveAt(0);
        settings.FortressOrderPriority = customOrder;
        TorleLix.Common.Settings.Save();
    }

    public void DoBuildingUpgrade()
    {
        // The fortress building savings are released on every call, so no old reservation stays in
        // place when the setting is off or nothing is chosen.
        adc.ClearSavings(MoneyUsage.FortressBuilding);
        if (!Settings.UpgradeFortressBuilding)
            return;
        if (Fortress.IsUpgradeFinishable())
            Fortress.Buildings[Fortress.CurrentBuildingUpgrade].FinishUpgrade();
        var building = GetBestBuildingUpgrade();
        if (building is null)
            return;
        var requirements = building.GetMissingUpgradeRequirement(true, true, true, true, true);
        if (requirements == BuildingUpgradeRequirements.GoldMissing)
        {
            // The silver cost is divided by 100 to get the gold amount to save.
            var gold = building.UpgradeCosts[CostType.Silver] / 100d;
            adc.SaveMoney(MoneyUsage.FortressBuilding, gold,
                string.Format(Resources.LogSavingForBuildingUpgrade, gold,
                    building.BuildingType.ToLocalizedString()));
            return;
        }

        if (requirements == BuildingUpgradeRequirements.ResourcesMissing)
        {
            // Gathering may cover the missing resources, so upgradability is checked again
            // afterwards.
            CollectResourceIfAllowsUpgrade(building);
        }

        if (building.IsUpgradable(true, true, true, true, true))
            UpgradeBuilding(building);
    }

    /// <summary>
    ///     Retrieves the next fortress building to upgrade
    /// </summary>
    /// <returns>The next fortress building to upgrade</returns>
    private FortressBuilding GetBestBuildingUpgrade()
    {
        var building = Fortress.GetNextBuilding();

        // Precedence rule: mandatory upgrades override the group bonus, which overrides the normal
        // next building. A pending prerequisite building then replaces whichever was chosen.
        if (Settings.PreferBuildingGroupBonus && CanPreferGroupOver(building))
            building = Fortress.Buildings[FortressBuildingType.GroupBonus];

        if (Fortress.MandatoryUpgrades.Count > 0)
            building = Fortress.Buildings[Fortress.MandatoryUpgrades.First()];

        if (building is null) return null;

        var preRequisite = building.RemainingBuildingPrerequisites();
        return preRequisite != FortressBuildingType.None ? Fortress.Buildings[preRequisite] : building;
    }

    /// <summary>
    /// Gathers wood or stone only when gathering both would cover the whole upgrade cost. The
    /// amount gathered is capped by free storage. For example, stone saved 800, MaxSave 1000 and
    /// 500 in the building give 200 gathered and 1000 in total.
    /// </summary>
    private void CollectResourceIfAllowsUpgrade(FortressBuilding building)
    {
        var stone = Fortress.Resources[FortressResourceType.Stone];
        var wood = Fortress.Resources[FortressResourceType.Wood];
        var leftToFillStone = stone.MaxSave - stone.Saved;
        var leftToFillWood = wood.MaxSave - wood.Saved;
        var stoneGathered = Math.Min(leftToFillStone, stone.CurrentlyInBuilding());
        var woodGathered = Math.Min(leftToFillWood, wood.CurrentlyInBuilding());
        var stoneResult = stone.Saved + stoneGathered;
        var woodResult = wood.Saved + woodGathered;
        var stoneCost = building.UpgradeCosts[CostType.Stone];
        var woodCost = building.UpgradeCosts[CostType.Wood];
        if (stoneCost > stoneResult || woodCost > woodResult)
        {
            return;
        }

        if (woodCost > wood.Saved && woodGathered > 0)
        {
            Debug($"Collecting wood to finish {building.BuildingType}");
            wood.Gather();
        }

        if (stoneCost > stone.Saved && stoneGathered > 0)
        {
            Debug($"Collecting stone to finish {building.BuildingType}");
            stone.Gather();
        }
    }

    /// <summary>
    ///     Determines whether a gem search can be done
    /// </summary>
    private bool IsGemSearchAllowed()
    {
        var gemMine = Fortress.GetGemMine();
        if (!adc.IsStarted) return false;

        if (adc.Level < 25) return false;

        if (gemMine.Level <= 0) return false;

        if (!Settings.FortressSearchGems) return false;

        if (!IsFortressCollectTime()) return false;

        if (Settings.FortressSearchGemsLongGuard) return true;

        // With the long-guard setting, a search is always allowed. Otherwise it is blocked only
        // while the character is still busy working more than 6 hours and the search's Hours part
        // exceeds 2. A 2h59m search has Hours 2 and is allowed, while a 3h search is blocked.
        return
            adc is not
                { CurrentAction: ActionType.Work, BusyUntil: var busyUntil, WorkHours: > 6 } ||
            busyUntil <= DateTime.Now || //not busy
            TimeSpan.FromSeconds(gemMine.SearchCosts[CostType.Time])
                .Hours<= 2; //library will finish before the second block of hours start.
    }

    /// <summary>
    /// Completes a finished search. For a search still running, it also finishes at once when
    /// skipping is enabled and the search's time value in seconds is below the skip threshold.
    /// </summary>
    private void TryFinishGemSearch()
    {
        var gemMine = Fortress.GetGemMine();
        if (Fortress.IsGemSearchFinishable()) //Finish search of last run, if possible
        {
            gemMine.FinishSearch();
            return;
        }

        if (!Fortress.IsGemSearchRunning())
            return;
        if (!Settings.FortressSearchGemsEnableSkip)
            return;
        if (gemMine.SearchCosts[CostType.Time] >=
            Settings.FortressSearchGemsSkipAtTime.TotalSeconds)
            return;
        gemMine.FinishSearch(true);
    }

    /// <summary>
    /// A search starts only after allowance, finishing, running and ShouldDoGemSearch checks pass.
    /// The state is checked again after a random 3 to 6 second pause.
    /// </summary>
    public void DoGemSearch()
    {
        var gemMine = Fortress.GetGemMine();
        if (!IsGemSearchAllowed())
        {
            return;
        }

        TryFinishGemSearch();

        if (Fortress.IsGemSearchRunning()) //Search in progress
            return;
        if (!ShouldDoGemSearch())
            return;
        SFTools.SleepRandomSeconds(3, 6);
        if (Fortress.IsGemSearchRunning()) //Search got started in the meantime
            return;
        if (gemMine.Level <= 0)
            return;
        if (!gemMine.IsSearchPossible())
            return;
        gemMine.StartSearch();
    }

    /// <summary>
    /// Returns false only when a search would delay the gem mine's own upgrade. That happens when
    /// the mine is below level 25, building upgrades are on, and the mine is the next building. It
    /// also needs the upgrade to finish before the search does, the wood left after the search cost
    /// to stay above the upgrade's wood cost, and stone to be short.
    /// </summary>
    private bool ShouldDoGemSearch()
    {
        var gemMine = Fortress.GetGemMine();
        if (gemMine.Level >= 25)
            return true;
        if (!Settings.UpgradeFortressBuilding)
            return true;
        if (Fortress.GetNextBuilding() != gemMine)
            return true;
        var searchCosts = gemMine.SearchCosts;
        var finishOfSearch = DateTime.Now.AddSeconds(searchCosts[CostType.Time]);
        if (Fortress.UpgradeFinish > finishOfSearch)
            return true;
        var upgradeCosts = gemMine.UpgradeCosts;
        if (Fortress.Resources[FortressResourceType.Wood].InBuilding - searchCosts[CostType.Wood] <=
            upgradeCosts[CostType.Wood])
            return true;
        var stone = Fortress.Resources[FortressResourceType.Stone];
        if (upgradeCosts[CostType.Stone] <= stone.InBuilding)
            return true;
        // Example: 600 stone short at 200 per hour gives 3 hours. A 7200 second search gives 7200
        // * 1.5 / 3600 = 3 hours, and 3 >= 3 returns true.
        var secondsUntilRocksAccumulated =
            upgradeCosts[CostType.Stone] - stone.InBuilding;
        var hoursUntilRocksAccumulated = secondsUntilRocksAccumulated / (double)stone.PerHour;
        var hoursUntilUpgrade = (double)searchCosts[CostType.Time] * 1.5 / 3600;
        if (hoursUntilRocksAccumulated >= hoursUntilUpgrade)
            return true;
        return false;
    }

    /// <summary>
    /// Collecting is blocked during the global sleep night time and between GatherStopFrom and
    /// GatherStopUntil.
    /// </summary>
    public bool IsFortressCollectTime()
    {
        if (GlobalSettings.Settings.IsCurrentlySleepNightTime)
            return false;

        return !DateTime.Now.TimeOfDay.isTimeBetween(Settings.GatherStopFrom,
            Settings.GatherStopUntil);
    }
}
