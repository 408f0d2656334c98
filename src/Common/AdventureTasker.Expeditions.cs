/*
 * Drives an account's expedition from choosing an offer to collecting the reward.
 * AdvanceExpedition reads the active expedition's stage and hands it to one handler per stage.
 * Encounter picks are scored by ScoreEncounter and its helpers, the boss fight first frees bag
 * slots, reward picks follow a configured priority, and waits are either left to run or skipped
 * with glasses. PickExpedition starts a new expedition, buying beer for the ALU it needs and
 * ranking offers with CompareExpeditions. The handlers share NextTavernCheck to delay the next
 * attempt after a failure, and most end by raising a change notice on Account.Tavern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;
using static TorleLix.Common.SFTools;

namespace TorleLix.Common;

public sealed partial class AdventureTasker
{
    // expedition
    private void AdvanceExpedition()
    {
        // Without an active expedition there is nothing to advance, so the next tavern check is
        // pushed 5 to 15 minutes out.
        var active = Tavern.Expeditions?.Active;
        if (active == null)
        {
            Warn(Resources.LogExpeditionStateMissing);
            NextTavernCheck = DateTime.Now.AddMinutesRandom(5, 15);
            return;
        }

        // A waiting stage is acted on from the cached state. Any other stage is refreshed with
        // Account.update and read again, so the pick is made on refreshed data.
        var stage = active.CurrentStage();
        if (stage is not ExpeditionWaitingStage)
        {
            Account.update();
            stage = active.CurrentStage();
        }

        switch (stage)
        {
            case ExpeditionEncounterStage es:
                PickExpeditionEncounter(active, es);
                break;
            case ExpeditionBossStage bs:
                FightExpeditionBoss(active, bs.Boss);
                break;
            case ExpeditionRewardStage reward:
                PickExpeditionReward(reward);
                break;
            case ExpeditionWaitingStage waiting:
                HandleExpeditionWait(waiting);
                break;
            case ExpeditionFinishedStage:
                FinishExpedition();
                break;
            // An unrecognised stage is not acted on; only a warning and a 5 to 15 minute delay
            // follow.
            case ExpeditionUnknownStage:
            default:
                Warn(Resources.LogUnknownExpeditionStage);
                NextTavernCheck = DateTime.Now.AddMinutesRandom(5, 15);
                break;
        }
    }

    private void FightExpeditionBoss(Expedition active, ExpeditionBoss boss)
    {
        // Stops here when the bag can't take the boss's items; PrepareExpeditionBoss has already
        // set a one-minute retry.
        if (!PrepareExpeditionBoss(boss))
            return;
        Info(Resources.LogExpeditionBossFight);
        var error = FightExpeditionBoss().Error;
        if (error != null)
        {
            ErrorFmt(Resources.LogExpeditionBossFightFailed, error);
            Account.NotifyPropertyChanged(nameof(Account.Tavern));
            return;
        }
        // A boss beaten on floor 9 or above is logged as the completed expedition.
        if (active.CurrentFloor >= 9)
            LogExpeditionCompletion(active);
        // A wait stage that follows the fight is picked up in the same pass instead of on the next
        // tavern check.
        ContinueIfWaiting();
    }

    /// <summary>
    /// Picks encounter 1 to fight the boss. It wears the manequin while it runs.
    /// </summary>
    public Response FightExpeditionBoss()
    {
        // The bonus set is worn only for the single pick command. It is swapped back afterwards
        // whether or not the response carries an error.
        if (Settings.UseManequin)
            Account.Taskers.Item.SwapToBonusEquipment();
        var response = Account.Send(new ExpeditionPickEncounterCommand(1));
        if (Settings.UseManequin)
            Account.Taskers.Item.SwapToBattleEquipment();
        return response;
    }

    /// <summary>
    /// Collects the reward.
    /// </summary>
    public Response FinishExpedition()
    {
        // Finishing is sent as the same pick of choice 1 that the boss and wait stages use.
        var response = Account.Send(new ExpeditionPickEncounterCommand(1));
        if (response.Error != null)
        {
            ErrorFmt(Resources.LogExpeditionFinishFailed, response.Error);
            Account.NotifyPropertyChanged(nameof(Account.Tavern));
            NextTavernCheck = DateTime.Now.AddMinutesRandom(10, 15);
            return response;
        }

        // Skills are trained only after a successful finish, and only when the skill time mode
        // allows training after each quest.
        TrainSkillsAfterAdventure();
        return response;
    }

    private void ContinueIfWaiting()
    {
        // Reads the current stage again, so a wait that follows a pick is handled in the same
        // pass.
        if (Tavern.Expeditions?.Active?.CurrentStage() is ExpeditionWaitingStage waiting)
            HandleExpeditionWait(waiting);
        Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }

    private bool PrepareExpeditionBoss(ExpeditionBoss boss)
    {
        // A negative item count is only warned about and never passed to MakeFreeSlots. Both it
        // and a bag that can't be emptied far enough lead to a one-minute retry and false.
        if (boss.Items < 0)
            WarnFmt(Resources.LogExpeditionItemCountInvalid, boss.Items);
        else if (Bag.MakeFreeSlots(boss.Items))
            return true;
        else
            WarnFmt(Resources.LogExpeditionWaitingForSlots, boss.Items, Bag.FreeSlots.Count());
        NextTavernCheck = DateTime.Now.AddMinutes(1);
        return false;
    }

    private void PickExpedition()
    {
        // With no ALU left (below 0.01), one ALU's worth of beer is bought first. If that still
        // leaves less than 1 ALU, no expedition is picked.
        if (Account.ALU < 0.01)
        {
            if (!BuyBeerIfNecessary(1))
                return;
            if (Account.ALU < 1)
            {
                WarnFmt(Resources.LogAdventureAluShort, 1, Account.ALU);
                return;
            }
        }

        var offers = Tavern.Expeditions?.Available;
        if (offers == null || offers.Count == 0)
        {
            Warn(Resources.LogExpeditionNoneAvailable);
            return;
        }
        LogExpedition();

        var availableAlu = Tavern.MaxObtainableALU();
        // Offers keep their 0-based position in the tavern list, because the start command needs
        // that position even after unaffordable offers are filtered out. AluSec divided by 60
        // gives the ALU an offer costs: 1200 AluSec needs 20 ALU.
        var candidates = offers
            .Select((expedition, position) => (expedition, position))
            .Where(a => a.expedition.AluSec / 60.0 <= availableAlu)
            .ToList();
        if (candidates.IsEmpty())
        {
            WarnFmt(Resources.LogExpeditionNoneAffordable, availableAlu);
            return;
        }

        // If no slot can be freed, the inventory handling decides, before any beer is bought.
        // Under Ignore the expedition starts anyway with a full bag.
        if (Bag.MakeFreeSlot() == null && Settings.TavernInventoryFull != InventoryFullHandling.Ignore)
        {
            HandleFullInventory();
            return;
        }
        if (Bag.IsFull)
            Info(Resources.LogExpeditionStartItemFull);

        // The best offer is chosen only after the free-slot check, so beer is bought only for an
        // expedition that will be started.
        var (picked, position) = BestExpedition(candidates);
        var neededAlu = picked.AluSec / 60.0;
        // Beer is bought for the chosen offer's own cost, and ALU is checked once more before the
        // start command is sent.
        if (!BuyBeerIfNecessary(neededAlu))
            return;
        if (Account.ALU < neededAlu)
        {
            WarnFmt(Resources.LogAdventureAluShort, Math.Round(neededAlu), Account.ALU);
            return;
        }

        var name = new ExpeditionLocalized(picked.Target).ToString();
        InfoFmt(Resources.LogExpeditionStarting, name);
        // position is 0-based from the offer list; the command takes it 1-based.
        var error = Account.Send(new ExpeditionStartCommand(position + 1)).Error;
        if (error != null)
        {
            ErrorFmt(Resources.LogExpeditionStartFailed, error);
            NextTavernCheck = DateTime.Now.AddMinutesRandom(10, 15);
        }
        Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }

    /// <summary>
    /// The expedition an account should start, as a 0-based offer position. 
    /// The specials are taken first; the length decides between expeditions that are alike.
    /// </summary>
    internal (AvailableExpedition Expedition, int Position) BestExpedition(
        List<(AvailableExpedition Expedition, int Position)> candidates)
        => candidates.Skip(1).Aggregate(candidates[0],
            (best, next) => CompareExpeditions(next.Expedition, best.Expedition) < 0 ? next : best);

    /// <summary>
    /// Negative when a should be started before b. Specials decide first. Then comes the length
    /// preference: Short puts the lower AluSec first, Long the higher, and any other setting leaves
    /// them equal. Last comes the type priority list. BestExpedition replaces its pick only on a
    /// strictly negative result, so offers that stay equal after all three keep the earlier
    /// position.
    /// </summary>
    internal int CompareExpeditions(AvailableExpedition a, AvailableExpedition b)
    {
        var cmp = CompareSpecials(a, b);
        if (cmp == 0)
        {
            cmp = Settings.ExpeditionLengthPreference switch
            {
                ExpeditionLengthPreference.Short => a.AluSec.CompareTo(b.AluSec),
                ExpeditionLengthPreference.Long => b.AluSec.CompareTo(a.AluSec),
                _ => 0
            };
        }
        return cmp == 0 ? CompareByTypePriority(a, b) : cmp;
    }

    private int CompareSpecials(AvailableExpedition a, AvailableExpedition b)
    {
        // Egg is weighed before DailyTask. The DailyTask check runs only when the egg check leaves
        // the two equal.
        var cmp = CompareSpecial(a, b, ExpeditionSpecial.Egg, Settings.ExpeditionPreferEgg);
        return cmp != 0 ? cmp : CompareSpecial(a, b, ExpeditionSpecial.DailyTask, Settings.ExpeditionPreferDailyTask);
    }

    private static int CompareSpecial(
        AvailableExpedition a,
        AvailableExpedition b,
        ExpeditionSpecial wanted,
        bool enabled)
    {
        // Equal specials or a disabled preference give no order. Otherwise the one carrying the
        // wanted special comes first. If neither carries it, for example Egg against none while
        // DailyTask is checked, the result is 0.
        if (!enabled || a.Special == b.Special)
            return 0;
        return a.Special == wanted ? -1 : b.Special == wanted ? 1 : 0;
    }

    /// <summary>
    /// Negative when <paramref name="a" /> is asked for before <paramref name="b" />. A target
    /// left off the list is asked for last.
    /// </summary>
    private int CompareByTypePriority(AvailableExpedition a, AvailableExpedition b)
        => TypeRank(a).CompareTo(TypeRank(b));

    private int TypeRank(AvailableExpedition expedition)
    {
        // rank is the index of the first priority entry with the same target. A target not listed
        // gets int.MaxValue, so two unlisted targets tie.
        var rank = Settings.ExpeditionTypePriority
            .FindIndex(a => a.ExpeditionThing == expedition.Target);
        return rank < 0 ? int.MaxValue : rank;
    }

    private void PickExpeditionReward(ExpeditionRewardStage expeditionRewardStage)
    {
        var types = expeditionRewardStage.Rewards.Select(a => a.Type).ToList();
        var offered = string.Join(", ", types.Select(a => a.ToLocalizedString()));
        InfoFmt(Resources.LogExpeditionRewardsOffered, offered);
        // Walks the priority list in order and takes the offer position of the first preferred
        // type that is offered. If none is offered, FirstOrDefault yields 0, so the first reward
        // is taken. Example: priority X then Y with offers Y, Z gives index 0 through Y.
        var index = Settings.ExpeditionItemPriority
            .Select(pref => types.IndexOf(pref.RewardType))
            .FirstOrDefault(index => index != -1);
        var picked = types.Skip(index).FirstOrDefault();
        var error = Account.Send(new ExpeditionPickEncounterCommand(index + 1)).Error;
        if (error != null)
        {
            ErrorFmt(Resources.LogExpeditionRewardPickFailed, error);
            Account.NotifyPropertyChanged(nameof(Account.Tavern));
            NextTavernCheck = DateTime.Now.AddMinutesRandom(1, 3);
            return;
        }
        InfoFmt(Resources.LogExpeditionRewardPicked, picked.ToLocalizedString());
        ContinueIfWaiting();
    }

    private void PickExpeditionEncounter(Expedition active, ExpeditionEncounterStage encounterStage)
    {
        var encounters = encounterStage.Encounters;
        var scores = ScoreEncounters(encounters, active, Settings.ExpeditionStrategy);
        LogExpeditionEncounters(encounters, scores);
        // The first encounter with the highest score wins, so ties go to the lower position. With
        // no scores, choice 1 is sent anyway and picked may be null, which is logged as Unknown.
        var bestIndex = scores.Count > 0 ? scores.IndexOf(scores.Max()) : 0;
        var picked = encounters.ElementAtOrDefault(bestIndex);
        var error = Account.Send(new ExpeditionPickEncounterCommand(bestIndex + 1)).Error;
        if (error != null)
        {
            ErrorFmt(Resources.LogExpeditionEncounterPickFailed, error);
            Account.NotifyPropertyChanged(nameof(Account.Tavern));
            NextTavernCheck = DateTime.Now.AddMinutesRandom(1, 3);
            return;
        }
        InfoFmt(Resources.LogExpeditionEncounterPicked, picked?.Type.ToLocalizedString()
                                                        ?? Resources.Unknown);
        Account.NotifyPropertyChanged(nameof(Account.Tavern));
    }

    /// <summary>
    /// How good each encounter is right now. Higher is better.
    /// </summary>
    internal static List<int> ScoreEncounters(
        List<ExpeditionEncounter> encounters,
        Expedition active,
        ExpeditionStrategy strategy)
        => encounters.Select(encounter => ScoreEncounter(encounter, active, strategy)).ToList();

    internal static int ScoreEncounter(
        ExpeditionEncounter encounter,
        Expedition active,
        ExpeditionStrategy strategy)
    {
        // The gold bonus is folded into heroism, so it only counts in branches that return
        // heroism. The fixed scores for target, predecessor and bounty encounters replace it.
        var heroism = encounter.Heroism + GoldBonus(encounter, active, strategy);
        // The checks run in order: the target itself, then a predecessor of the target, then a
        // thing that is a bounty for nothing (heroism plus the carried-bounty bonus), and last a
        // bounty for other things.
        if (encounter.Type == active.TargetThing)
            return ScoreForTarget(active, heroism);
        if (active.TargetThing.TargetPredecessors().Contains(encounter.Type))
            return ScoreForPredecessor(active, heroism);
        var bounties = encounter.Type.IsBountyFor();
        if (bounties.Length == 0)
            return heroism + ScoreForCarriedBounties(encounter, active);
        return ScoreForBounty(bounties, active, heroism);
    }

    /// <summary>Choices left up to floor 9.</summary>
    internal static int ChoicesLeft(Expedition active)
        => Math.Max(0, 9 - active.CurrentFloor);

    /// <summary>Target pieces still missing; an implausible count counts as one.</summary>
    internal static int MissingPieces(Expedition active)
    {
        // A count above 10 is treated as one piece. Example: amount 100 and current 3 give 97,
        // returned as 1; amount 3 and current 1 give 2. A completed or overshot target gives 0 or
        // less.
        var missing = active.TargetAmount - active.TargetCurrent;
        return missing > 10 ? 1 : missing;
    }

    /// <summary>Extra score for keys and suitcases under the gold strategy.</summary>
    private static int GoldBonus(
        ExpeditionEncounter encounter,
        Expedition active,
        ExpeditionStrategy strategy)
    {
        if (strategy != ExpeditionStrategy.Gold)
            return 0;
        // Under the gold strategy a key adds 100 only while more than one choice is left, and a
        // suitcase always adds 200. Example: on floor 8 ChoicesLeft is 1, so a key adds nothing.
        if (encounter.Type == ExpeditionThing.Key && ChoicesLeft(active) > 1)
            return 100;
        return encounter.Type == ExpeditionThing.Suitcase ? 200 : 0;
    }

    private static int ScoreForTarget(Expedition active, int heroism)
    {
        var missing = MissingPieces(active);
        // If fewer choices remain than pieces are missing, the target can't be completed and the
        // piece is worth only its heroism. Example: floor 7 with 2 missing leaves 2 choices, so
        // the piece scores 18.
        if (ChoicesLeft(active) < missing)
            return heroism;
        if (missing == 1 && active.CurrentFloor > 8)
            return 25;
        return missing <= 0 ? heroism : 18;
    }

    private static int ScoreForPredecessor(Expedition active, int heroism)
    {
        var missing = MissingPieces(active);
        // A predecessor needs one more choice than the missing count, for itself and for the
        // target piece it leads to. Example: floor 6 with 2 missing leaves 3 choices and scores
        // 12; on floor 7 only 2 are left, so only heroism counts.
        if (ChoicesLeft(active) < missing + 1)
            return heroism;
        if (missing == 1 && active.CurrentFloor > 8)
            return 22;
        return missing <= 0 ? heroism : 12;
    }

    /// <summary>Scores an encounter that is a bounty for other things.</summary>
    private static int ScoreForBounty(ExpeditionThing[] bountyTargets, Expedition active, int heroism)
    {
        // Up to floor 7, or once nothing is missing, a bounty encounter gets a fixed 10 when it
        // hunts the target thing and 5 otherwise, ignoring heroism.
        if (active.CurrentFloor <= 7 || MissingPieces(active) <= 0)
            return bountyTargets.Contains(active.TargetThing)
                ? 10
                : 5;
        // From floor 9 on, only heroism counts.
        if (active.CurrentFloor != 8)
            return heroism;
        // On floor 8 a bounty scores only when a predecessor of one of its targets is already
        // carried.
        var needed = bountyTargets.Any(a => a.TargetPredecessors().Any(active.Items.Contains));
        if (!needed)
            return heroism;
        return bountyTargets.Contains(active.TargetThing)
            ? 8
            : 3;
    }

    // a bounty that hunts for something we are already carrying
    private static int ScoreForCarriedBounties(ExpeditionEncounter encounter, Expedition active)
    {
        // For each carried item whose bounty targets have the encounter's type as a predecessor,
        // adds 5 while more choices are left than pieces missing, and 3 otherwise. Two carried
        // items that match this way add 10.
        var bonus = 0;
        var choicesLeft = ChoicesLeft(active);
        var missing = MissingPieces(active);
        foreach (var carried in active.Items)
        {
            foreach (var bounty in carried.IsBountyFor())
            {
                if (bounty.TargetPredecessors().Contains(encounter.Type))
                    bonus += choicesLeft > missing
                        ? 5
                        : 3;
            }
        }
        return bonus;
    }

    private void HandleExpeditionWait(ExpeditionWaitingStage ews)
    {
        SleepRandom(500, 1500);
        var busyFor = ews.BusyUntil - DateTime.Now;
        // Once the wait is over, choice 1 is sent to move on; a failure retries in 1 to 3 minutes.
        if (busyFor.TotalMinutes <= 0)
        {
            var error = Account.Send(new ExpeditionPickEncounterCommand(1)).Error;
            if (error != null)
            {
                ErrorFmt(Resources.LogExpeditionEncounterPickFailed, error);
                NextTavernCheck = DateTime.Now.AddMinutesRandom(1, 3);
            }
            return;
        }

        // skip waiting only on request and only from a configured duration onwards
        if (!Settings.SkipQuestsWithGlass || busyFor.TotalMinutes < Settings.SkipQuestsWithGlassMinutes)
            return;
        // Divides the seconds left by 750 and rounds up. Example: 40 minutes left is 2400 seconds,
        // giving 3.2 and so 4 glasses.
        var glassNeeded = (long)Math.Ceiling(busyFor.TotalSeconds / 750.0);
        if (glassNeeded > Account.QuickSandGlassAmount)
        {
            DebugFmt(Resources.LogExpeditionSkipNotAffordable, glassNeeded,
                Account.QuickSandGlassAmount);
            return;
        }
        SkipExpedition(SkipType.Glass);
    }

    private void LogExpeditionEncounters(List<ExpeditionEncounter> encounters, List<int> scores)
    {
        var offers = new List<string>
        {
            Resources.LogExpeditionEncountersOffered
        };
        // scores must line up index for index with encounters. Numbering in the log is 1-based,
        // like the pick command.
        offers.AddRange(encounters.Select((encounter, i) => string.Format(
            Resources.LogExpeditionEncounterLine,
            i + 1, encounter.Type.ToLocalizedString(), scores[i], encounter.Heroism)));
        Info(string.Join(Environment.NewLine, offers));
    }

    private void LogExpedition()
    {
        var expeditions = Tavern.Expeditions?.Available;
        if (expeditions == null)
            return;
        var list = new List<string>
        {
            Resources.LogTavernEntering
        };
        // Each offer is listed with its 1-based number, localized target, duration from AluSec and
        // both locations.
        list.AddRange(expeditions.Index().Select(offer => string.Format(Resources.LogExpeditionOffer,
            offer.Index + 1, new ExpeditionLocalized(offer.Item.Target), sectomin(offer.Item.AluSec, false),
            offer.Item.Location1.ToLocalizedString(), offer.Item.Location2.ToLocalizedString())));
        Info(string.Join(Environment.NewLine, list));
    }

    private void LogExpeditionCompletion(Expedition exp)
    {
        // Above 90 the target amount is left out and only the current count is shown; otherwise
        // the reward reads like 3/5.
        var reward = exp.TargetAmount > 90
          ? exp.TargetCurrent.ToString()
          : $"{exp.TargetCurrent}/{exp.TargetAmount}";
        var target = new ExpeditionLocalized(exp.TargetThing).ToString();
        InfoFmt(Resources.LogExpeditionFinished, exp.Heroism, reward, target);
    }

    public Response SkipExpedition(SkipType skiptype)
    {
      // On failure the next tavern check moves 1 to 3 minutes out. The tavern change notice is
      // raised either way.
      var response = Account.Send(new ExpeditionSkipWaitCommand(skiptype));
      if (response.Error != null)
      {
        ErrorFmt(Resources.LogExpeditionSkipWaitFailed, response.Error);
        NextTavernCheck = DateTime.Now.AddMinutesRandom(1, 3);
      }
      else
        Info(Resources.LogExpeditionSkipped);
      Account.NotifyPropertyChanged(nameof(Account.Tavern));
      return response;
    }
    // expedition end
}
