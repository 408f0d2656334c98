using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;
using static TorleLix.Common.SFTools;

namespace TorleLix.Common
{
  public sealed partial class AdventureTasker : Tasker
  {
    // quest
    /// <summary>
    /// Logs the quest offers this account sees right now.
    /// </summary>
    private void LogQuests()
    {
      var quests = new List<string>
      {
        Resources.LogTavernEntering
      };
      // Empty quest slots are left out of the log.
      foreach (var a in Tavern.Quests)
      {
        if (a is null)
          continue;
        var itemText = "";
        if (a.Item != null)
          itemText = Environment.NewLine
                     + string.Format(Resources.LogQuestItemFound, a.Item.getCurrentMaxProfit(Account).Pretty(), "");
        quests.Add(string.Format(Resources.LogQuestOffer, a.Index, sectomin(a.AluSec, false),
          a.Gold.Pretty(), a.GoldRatio.Pretty(), a.Experience.Pretty(), Math.Round(a.ExperienceRatio, 3).Pretty(),
          a.QuestLocation.ToLocalizedString(), a.RedQuest ? Resources.LogQuestOfferRedMark : "", itemText));
      }
      Info(string.Join(Environment.NewLine, quests));
    }

    /// <summary>
    /// Best offer by the preference list, taken from its end.
    /// </summary>
    private (Quest Quest, string Strategy)? FindBestQuest(List<Quest> quests)
    {
      if (quests.IsEmpty())
        return null;
      // The list is read from its end, so the last entry ranks highest. The first entry that
      // yields a quest wins.
      foreach (var prio in Settings.PreferPriority.AsEnumerable().Reverse())
      {
        var bestQuest = PickQuest(prio, quests);
        if (bestQuest is { } a)
          return a;
      }
      return null;
    }

    /// <summary>Best offer matching one entry, or <c>null</c> when this entry picks none.</summary>
    private (Quest Quest, string Strategy)? PickQuest(QuestPreferMode prio, List<Quest> quests)
      => prio.PrefMode switch
      {
        PreferMode.BetterItem => PickBetterItemQuest(prio, quests),
        PreferMode.Normal => PickByTavernMode(quests),
        _ => PickByPreferMode(prio.PrefMode, quests) is { } a ? (a, prio.Name) : null
      };

    /// <summary>
    /// Modes without a picker return null, and the next preference entry is then tried.
    /// </summary>
    private Quest PickByPreferMode(PreferMode mode, List<Quest> quests) => mode switch
    {
      PreferMode.EpicItem => PickEpicItemQuest(quests),
      PreferMode.MonsterforSA => PickAlbumMonsterQuest(quests),
      PreferMode.PlayEvents => PickEventQuest(quests),
      PreferMode.KeysAndShards => PickKeyQuest(quests),
      PreferMode.ItemForWitch => PickWitchItemQuest(quests),
      PreferMode.RedQuests => PickRedQuest(quests),
      PreferMode.MissingPet => PickPetQuest(quests),
      _ => null
    };

    // the plain choice of the user, independent of any preferred item
    private (Quest Quest, string Strategy)? PickByTavernMode(List<Quest> quests)
    {
      var mode = Settings.QuestSelectionMode;
      var preferItemQuests = quests;
      // Item quests are skipped only when at least one offer has no item, so the list never
      // becomes empty.
      if (Settings.SkipItemQuest && preferItemQuests.Any(a => a.Item == null))
        preferItemQuests = quests.Where(a => a.Item == null).ToList();
      var bestQuest = mode switch
      {
        QuestSelectionMode.Smart => GetSmartQuest(Settings.SmartType, preferItemQuests),
        QuestSelectionMode.None => throw new ArgumentException("QuestSelectionMode falsch konfiguriert"),
        QuestSelectionMode.Gold or QuestSelectionMode.XP or QuestSelectionMode.Time => BestQuestByMode(
          preferItemQuests, mode),
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown quest selection mode")
      };
      return bestQuest is { } a ? (a, mode.ToLocalizedString()) : null;
    }

    private Quest PickEpicItemQuest(List<Quest> quests)
    {
      if (Bag.IsFull)
        return null;
      // A quest whose item goes to the epic item bag comes before any other epic item.
      return quests.Find(a => a.Item?.Position == ItemType.EpicItemBag)
             ?? quests.Find(a => a.Item?.isEpic == true);
    }

    private Quest PickAlbumMonsterQuest(List<Quest> quests)
    {
      var album = Account.Album;
      if (album == null || !album.Exists)
        return null;
      return quests.Find(a => !album.HasMonster(a.MonsterId));
    }

    private (Quest Quest, string Strategy)? PickBetterItemQuest(QuestPreferMode prio, List<Quest> quests)
    {
      if (Bag.IsFull)
        return null;
      // The account is checked before its companions. The first one with any qualifying offer gets
      // its highest-boost quest.
      var accounts = new List<IEquippable> { Account };
      if (Settings.EquipCompanion)
        if (Account.Companions is { } coll)
          accounts.AddRange(coll.Values);
      foreach (var equippable in accounts)
      {
        var betterItemQuest = quests
            .Where(a => a.Item != null)
            .Select(a => (Quest: a, Item: a.Item))
            .Where(a => ItemEvaluator.CanEquipItem(equippable, a.Item)
                     && ItemEvaluator.IsUsefulFor(equippable, a.Item, Settings,
                       equippable.Equipment[a.Item.Position]))
            .Select(a => (a.Quest, a.Item,
              Boost: ItemEvaluator.CheckItemBoost(equippable, a.Item, ItemType.None, true)))
            .Where(a => a.Boost > Settings.MinItemBoostInPercent)
            .OrderByDescending(a => a.Boost)
            .ToArray();
        if (!betterItemQuest.IsEmpty())
        {
          var (quest, item, _) = betterItemQuest.First();
          var gem = item.Gem;
          var gemSuffix = gem != null && gem.GemType != GemType.Unknown ? $" ({GemSuffix(gem.GemType)}) " : "";
          return (quest, prio.Name + gemSuffix);
        }
      }
      return null;
    }

    private Quest PickEventQuest(List<Quest> quests)
    {
      // This switch matches the whole flag value, so only a single active effect selects a ranking
      // order.
      return Account.EventEffects switch
      {
        EventEffect.GloriousGoldGalore =>
          BestQuestByKeys(quests, QuestSelectionMode.Gold, QuestSelectionMode.XP, QuestSelectionMode.Time),
        EventEffect.ExceptionalXpEvent =>
          BestQuestByKeys(quests, QuestSelectionMode.XP, QuestSelectionMode.Gold, QuestSelectionMode.Time),
        EventEffect.CrazyMushroomHarvest =>
          BestQuestByKeys(quests, QuestSelectionMode.Time, QuestSelectionMode.XP, QuestSelectionMode.Gold),
        _ => null
      };
    }

    /// <summary>The rank entry behind a gem word shown to the user, falling back on its value name.</summary>
    private static string GemSuffix(GemType gemType)
    {
      var gemName = Enum.IsDefined(gemType) ? gemType.ToLocalizedString() : gemType.ToString();
      return string.Format(Resources.NameQuestPriorityWithGem, gemName);
    }

    private Quest PickKeyQuest(List<Quest> quests)
      => Bag.IsFull
          ? null
          : quests.Find(a => a.Item?.Position is ItemType.Dungeonkey or ItemType.ToiletKey);

    private Quest PickWitchItemQuest(List<Quest> quests)
      => Bag.IsFull || !Witch.IsWitchAvailable(Account.Level)
          ? null
          : quests.Find(a => a.Item != null
                             && Account.Server.Witch.CanUseItem(a.Item, Account.EventEffects));

    private Quest PickRedQuest(List<Quest> quests)
      => quests.Find(a => a.RedQuest);

    private Quest PickPetQuest(List<Quest> quests)
    {
      return quests.FirstOrDefault(quest =>
      {
        // Pet requirements are checked for the time the quest would end, now plus its length.
        var finishTime = DateTime.Now.AddSeconds(quest.AluSec);
        return Account.PetCollection.Pets.Any(pet => pet.CanBeFound
                                                     && pet.RequirementsMet(quest.QuestLocation, finishTime));
      });
    }

    private void TryStartNewQuest()
    {
      // All slots empty means the offers are not loaded. The warning is shown only while ALU is
      // left.
      if (Tavern.Quests.All(a => a == null))
      {
        if (Account.ALU > 0)
          WarnFmt(Resources.LogQuestsNotLoaded, Account.ALU);
        return;
      }
      LogQuests();
      var possibleQuests = Tavern.Quests.OfType<Quest>().Where(a => a.AluSec / 60.0 <= Tavern.MaxObtainableALU())
          .ToList();
      if (possibleQuests.IsEmpty())
      {
        WarnFmt(Resources.LogQuestsTooLong, Account.ALU, Tavern.ShortestQuestMinutes());
        return;
      }

      // Freeing a slot is tried before choosing. Under Ignore the quest starts even with a full
      // bag.
      if (Bag.MakeFreeSlot() == null)
      {
        if (Settings.TavernInventoryFull != InventoryFullHandling.Ignore)
        {
          HandleFullInventory();
          return;
        }
        Info(Resources.LogQuestStartItemFull);
      }

      (Quest, string)? bestQuest = FindBestQuest(possibleQuests);

      if (bestQuest is not ({ } quest, { } strategy))
      {
        Error(Resources.LogNoSuitableQuest);
        return;
      }

      // Near the gold limit, skill training spends gold first when it is enabled. Otherwise the
      // quest is not started.
      if (Account.Gold + quest.Gold > long.MaxValue)
      {
        if (!Settings.Skills)
        {
          WarnFmt(Resources.LogQuestGoldCapWarning, (long.MaxValue - 1).Pretty());
          return;
        }
        else
        {
          var trainer = new SkillTrainer(Account);
          trainer.Skill(Account.EffectiveGold, int.MaxValue, true);
        }
      }
      var requiredAlu = quest.AluSec / 60.0;
      if (!BuyBeerIfNecessary(requiredAlu))
        return;
      // Checked again after buying, because purchases can stop early.
      if (Account.ALU < requiredAlu)
      {
        WarnFmt(Resources.LogAdventureAluShort, Math.Round(requiredAlu), Account.ALU);
        return;
      }

      StartBestQuest(quest, strategy);
    }

    private void StartBestQuest(Quest quest, string strategy)
    {
      var startQuestError = StartQuest(quest);
      if (startQuestError.IsError)
      {
        NextTavernCheck = DateTime.Now.AddMinutesRandom(10, 15);
        return;
      }
      InfoFmt(Resources.LogQuestStarted, quest.Index, strategy);
      UpdateQuestAverages();
      // Only one skip is tried, in this order: the free event skip, then an hourglass, then
      // mushrooms during happy hour.
      if (Settings.SkipQuests && Account.EventEffects.HasFlag(EventEffect.PieceworkParty))
      {
        SkipQuest(SkipType.None);
        return;
      }
      if (Settings.SkipQuestsWithGlass && Account.QuickSandGlassAmount > 0
                                       && quest.AluSec / 60.0 >= Settings.SkipQuestsWithGlassMinutes)
      {
        SkipQuest(SkipType.Glass);
        return;
      }
      // Mushrooms are spent only while the stock is strictly above the configured minimum.
      if (Tavern.IsHappyHour && Settings.SkipQuestsWithMush && Settings.MinMushrooms < Account.Mushrooms)
      {
        SkipQuest(SkipType.Mushroom);
      }
    }

    /// <summary>
    /// Takes the best offer of the loaded set into the running averages, which drive
    /// QuestSelectionMode.Smart. Red quests are left out. An empty set is skipped.
    /// </summary>
    private void UpdateQuestAverages()
    {
      var regular = Tavern.Quests.OfType<Quest>().Where(a => !a.RedQuest).ToArray();
      if (regular.IsEmpty())
        return;
      // Both averages use the old count. The count is raised once afterwards.
      Settings.XpAverage = FoldAverage(Settings.XpAverage, Settings.QuestCount, regular,
        a => a.ExperienceRatio);
      Settings.GoldAverage = FoldAverage(Settings.GoldAverage, Settings.QuestCount, regular,
        a => a.GoldRatio);
      Settings.QuestCount++;
    }

    /// <summary>
    /// Taking Max of the folded values equals folding the best ratio. With average 10, count 4 and
    /// a best ratio of 15: (40 + 15) / 5 = 11.
    /// </summary>
    private static double FoldAverage(double average, long questCount, IEnumerable<Quest> offers,
        Func<Quest, double> ratio)
      => Math.Round(offers.Max(a => (average * questCount + ratio(a)) / (questCount + 1)), 2);

    private Quest GetSmartQuest(SmartType type, List<Quest> questList)
    {
      // NaN averages would make every threshold comparison false, so they are reset to 0.
      if (double.IsNaN(Settings.XpAverage) || double.IsNaN(Settings.GoldAverage))
      {
        Settings.XpAverage = 0;
        Settings.GoldAverage = 0;
        Warn(Resources.LogSmartAverageInvalid);
      }
      // Throws when the list is empty, so callers must pass at least one offer.
      var preferred = BestQuestByMode(questList, type.First)
                      ?? throw new InvalidOperationException($"No offer left to rank by {type.First}");
      // there is no seconds average to wait for
      if (type.First == QuestSelectionMode.Time)
        return preferred;
      var byXp = type.First == QuestSelectionMode.XP;
      // The offer must beat average × SmartMod strictly. With average 10 and a mod of 1.2, the
      // threshold is 12. An offer of 11 falls back, 1 short and 8.33% below.
      var threshold = (byXp ? Settings.XpAverage : Settings.GoldAverage) * GlobalSettings.Settings.SmartMod;
      var actual = byXp ? preferred.ExperienceRatio : preferred.GoldRatio;
      if (actual > threshold)
      {
        IniFile.Instance.RequestSave();
        return preferred;
      }
      InfoFmt(Resources.LogQuestSmartFallback, type.Alternate.ToLocalizedString(),
        type.First.ToLocalizedString(), type.First.ToLocalizedString(), preferred.Index,
        Math.Round(threshold - actual, 2), PercentBelow(actual, threshold));
      return BestQuestByMode(questList, type.Alternate)
             ?? throw new InvalidOperationException($"No offer left to rank by {type.Alternate}");
    }

    /// <summary>How many percent below the threshold the actual value is, <c>0</c> for a missing threshold.</summary>
    private static double PercentBelow(double actual, double threshold)
      => threshold > 0 ? Math.Round(100 - actual / threshold * 100, 2) : 0;

    private Quest BestQuestByMode(List<Quest> quests, QuestSelectionMode mode)
    {
      var (primary, secondary, tertiary) = RankingKeys(mode);
      return BestQuestByKeys(quests, primary, secondary, tertiary);
    }

    /// <summary>
    /// The order the offers are ranked by. The two other scores break ties instead of picking a
    /// quest that is worse on the primary one.
    /// </summary>
    private (QuestSelectionMode Primary, QuestSelectionMode Secondary, QuestSelectionMode Tertiary) RankingKeys(
        QuestSelectionMode mode)
      => RankingKeys(mode, mode switch
      {
        QuestSelectionMode.Gold => Settings.QuestGoldSecondary,
        QuestSelectionMode.XP => Settings.QuestXPSecondary,
        QuestSelectionMode.Time => Settings.QuestTimeSecondary,
        _ => mode
      });

    /// <summary>
    /// A secondary that equals the primary, or is missing, takes the default middle key. Gold with
    /// Time or Gold as secondary ranks Gold, Time, XP.
    /// </summary>
    private static (QuestSelectionMode Primary, QuestSelectionMode Secondary, QuestSelectionMode Tertiary
    ) RankingKeys(QuestSelectionMode primary, QuestSelectionMode secondary) => primary switch
    {
      QuestSelectionMode.Gold when secondary == QuestSelectionMode.XP => (QuestSelectionMode.Gold,
        QuestSelectionMode.XP, QuestSelectionMode.Time),
      QuestSelectionMode.Gold => (QuestSelectionMode.Gold, QuestSelectionMode.Time, QuestSelectionMode.XP),
      QuestSelectionMode.XP when secondary == QuestSelectionMode.Gold => (QuestSelectionMode.XP,
        QuestSelectionMode.Gold, QuestSelectionMode.Time),
      QuestSelectionMode.XP => (QuestSelectionMode.XP, QuestSelectionMode.Time, QuestSelectionMode.Gold),
      QuestSelectionMode.Time when secondary == QuestSelectionMode.XP => (QuestSelectionMode.Time,
        QuestSelectionMode.XP, QuestSelectionMode.Gold),
      QuestSelectionMode.Time => (QuestSelectionMode.Time, QuestSelectionMode.Gold, QuestSelectionMode.XP),
      _ => throw new InvalidOperationException($"Quests cannot be ranked by {primary}")
    };

    /// <summary>
    /// Returns null for an empty list. Full ties keep the earlier offer.
    /// </summary>
    private static Quest BestQuestByKeys(List<Quest> quests, QuestSelectionMode primary,
        QuestSelectionMode secondary, QuestSelectionMode tertiary)
    {
      if (quests.IsEmpty())
        return null;
      var best = quests[0];
      for (var i = 1; i < quests.Count; i++)
      {
        if (CompareQuests(quests[i], best, primary, secondary, tertiary) < 0)
          best = quests[i];
      }
      return best;
    }

    private static int CompareQuests(Quest a, Quest b, QuestSelectionMode primary,
        QuestSelectionMode secondary, QuestSelectionMode tertiary)
      => CompareBy(a, b, primary) is var first && first != 0
          ? first
          : CompareBy(a, b, secondary) is not 0 and var second
              ? second
              : CompareBy(a, b, tertiary);

    /// <summary>
    /// Negative means a ranks higher: a bigger ratio or a shorter duration.
    /// </summary>
    private static int CompareBy(Quest a, Quest b, QuestSelectionMode key) => key switch
    {
      QuestSelectionMode.Gold => b.GoldRatio.CompareTo(a.GoldRatio),
      QuestSelectionMode.XP => b.ExperienceRatio.CompareTo(a.ExperienceRatio),
      QuestSelectionMode.Time => a.AluSec.CompareTo(b.AluSec),
      _ => 0
    };

    public Response StartQuest(Quest quest)
    {
      var response = Account.Send(new StartQuestCommand(quest.Index));
      if (response.Error != null)
        ErrorFmt(Resources.LogQuestStartFailed, response.Error);
      else
        Tavern.ChosenQuest = quest;
      return response;
    }

    public Response FinishQuest()
    {
      // Returns null while the quest is still running.
      if (Account.BusyUntil >= DateTime.Now)
        return null;
      if (Settings.UseManequin)
        Account.Taskers.Item.SwapToBonusEquipment();
      var response = Account.Send(new FinishQuestCommand(SkipType.None));
      if (Settings.UseManequin)
        Account.Taskers.Item.SwapToBattleEquipment();
      if (response.Error != null)
      {
        ErrorFmt(Resources.LogQuestFinishFailed, response.Error);
        NextTavernCheck = DateTime.Now.AddMinutesRandom(10, 15);
        return response;
      }
      response.FightResponse?.LogQuestEnd();
      TrainSkillsAfterAdventure();
      return response;
    }

    public Response SkipQuest(SkipType t)
    {
      if (Account.CurrentAction != ActionType.Quest)
        return null;
      var eventSkippable = Account.EventEffects.HasFlag(EventEffect.PieceworkParty);
      // Skipping outside happy hour works only with an hourglass or during the event.
      if (!Tavern.IsHappyHour && t != SkipType.Glass && !eventSkippable)
        return null;
      if (Tavern.ChosenQuest == null)
        return null;
      var response = Account.Send(new FinishQuestCommand(t));
      if (response.Error != null)
      {
        ErrorFmt(Resources.LogQuestSkipFailed, response.Error);
        return response;
      }
      //update current action
      Tavern.ChosenQuest = null;
      Account.BusyUntil = default;
      Account.CurrentAction = ActionType.None;
      Account.NotifyPropertyChanged(nameof(Account.Tavern));
      var reason = t == SkipType.None && eventSkippable
          ? Resources.LogQuestSkipReasonEvents
          : t.ToLocalizedString();
      InfoFmt(Resources.LogQuestSkipped, reason);
      response.FightResponse?.LogQuestEnd();
      TrainSkillsAfterAdventure();
      return response;
    }

    public Response StopQuest()
    {
      var response = Account.Send(new StopQuestCommand());
      if (response.Error != null)
      {
        ErrorFmt(Resources.LogQuestAbortFailed, response.Error);
        return response;
      }

      // The chosen quest is cleared only if the account still shows a quest.
      if (Account.CurrentAction == ActionType.Quest)
      {
        Tavern.ChosenQuest = null;
        Info(Resources.LogQuestAbort);
      }
      return response;
    }
    // quest end
  }
}
