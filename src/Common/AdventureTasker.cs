/*
 * Runs the tavern and city guard side of an account each time DoAdventure is called. The account's
 * current action decides whether it finishes a quest, starts an adventure, collects the city guard
 * or advances an expedition. NextTavernCheck gates every call, and handlers push it forward after
 * failures or waits. An idle account with tavern time left aligns its preferred adventure type and
 * takes a quest or an expedition. Otherwise it goes to the city guard for hours worked out from
 * the watch window, the quest start time and the sleep window.
 */
using System;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common
{
    public sealed partial class AdventureTasker : Tasker
  {
    /// <summary>
    /// Upper bound for one city guard shift; the hour calculation clamps to it.
    /// </summary>
    private const int MaxWorkHours = 10;
    /// <summary>
    /// Adventure handling is skipped until this time. It starts at construction time, so the first
    /// call runs.
    /// </summary>
    internal DateTime NextTavernCheck { get; set; } = DateTime.Now;
    /// <summary>
    /// City guard collection is blocked until this time after a failed or inconsistent collect.
    /// </summary>
    private DateTime _cityGuardLock;
    private static readonly TimeSpan OneDay = new(24, 0, 0);
    private static readonly TimeSpan OneHour = new(1, 0, 0);
    private static readonly TimeSpan UnsetTime = TimeSpan.Zero;
    private static readonly TimeSpan SleepBuffer = new(0, 5, 0);
    private static readonly TimeSpan GoldEventLookahead = new(10, 0, 0);
    /// <summary>
    /// Server day on which a change of the preferred adventure type was last attempted, allowing at
    /// most one attempt per day.
    /// </summary>
    private DateOnly? _settledOn = null;

    public AdventureTasker(Account acc) : base(acc, LogSource.Tavern) { }

    private Bag Bag
      => Account.Bag;

    private Tavern Tavern
      => Account.Tavern;

    internal void DoAdventure()
    {
      if (NextTavernCheck > DateTime.Now)
        return;
      // Any action not listed leaves nothing to do here.
      switch (Account.CurrentAction)
      {
        case ActionType.Quest:
          FinishQuest();
          break;
        case ActionType.None:
          StartNewAdventure();
          break;
        case ActionType.Work:
          CollectCityGuard();
          break;
        case ActionType.Expedition:
          AdvanceExpedition();
          break;
      }
    }

    private void StartNewAdventure()
    {
      if (!Settings.Tavern)
      {
        DoCityGuard();
        return;
      }

      // Before the configured quest start, by server time of day, the account works the city guard
      // instead.
      if (Account.Server.CurrentTime.TimeOfDay < Settings.TavernQuestStart)
      {
        DoCityGuard();
        return;
      }
      // Account state is refreshed before the preference and done-for-today checks read it.
      Account.update();

      EnsurePreferredAdventure();
      if (Tavern.DoneForToday())
      {
        DoCityGuard();
        return;
      }
      if (Tavern.PreferredAdventure == AdventureType.Expedition)
      {
        PickExpedition();
        return;
      }
      TryStartNewQuest();
    }


    internal void EnsurePreferredAdventure()
    {
      // Only an idle account may switch, and an unknown (null) current preference is left alone.
      if (Account.CurrentAction != ActionType.None)
        return;
      var wanted = Settings.PreferExpeditions ? AdventureType.Expedition : AdventureType.Quest;
      if (Tavern.PreferredAdventure is not { } current)
        return;
      var today = DateOnly.FromDateTime(Account.Server.CurrentTime);
      if (current == wanted || _settledOn == today)
        return;
      // The day is recorded before the lock check and the command, so a locked or failed change is
      // not retried until the next server day.
      _settledOn = today;
      if (!Tavern.CanChangePreferredAdventure())
      {
        WarnFmt(Resources.LogPreferenceLockedToday, current.ToLocalizedString());
        return;
      }
      var error = Account.Send(new UserSettingsUpdateCommand(wanted)).Error;
      if (error != null)
      {
        ErrorFmt(Resources.LogPreferenceChangeFailed, error, current.ToLocalizedString());
        return;
      }
      // Re-reads the preference after a successful command and logs it as ignored if it still
      // differs.
      if (Tavern.PreferredAdventure != wanted)
        ErrorFmt(Resources.LogPreferenceChangeIgnored, current.ToLocalizedString());
    }

    public bool BuyBeer()
    {
      var response = TryBuyBeer();
      // A null response means the account was busy, so no beer was bought.
      return response != null && response.IsSuccess;
    }

    public Response TryBuyBeer()
    {
      if (Account.CurrentAction != ActionType.None)
        return null;
      var response = Account.Send(new BuyBeerCommand());
      if (response.Error != null)
      {
        ErrorFmt(Resources.LogBeerBuyFailed, response.Error);
        return response;
      }
      Account.Log.Info(Resources.LogBeerBought, LogSource.Mushrooms);
      return response;
    }

    private bool BuyBeerIfNecessary(double requiredAlu)
    {
      // BeersFor counts 20 ALU per beer and rounds up, so zero or less means current ALU already
      // suffices. Example: 35 ALU needed with 0 held gives ceil(1.75) = 2 beers.
      var beersNeeded = BeersFor(requiredAlu);
      if (beersNeeded <= 0)
        return true;
      var buyable = Tavern.MaxBuyableBeer();
      if (beersNeeded > buyable)
      {
        WarnFmt(Resources.LogNotEnoughBeer, beersNeeded, buyable);
        return false;
      }
      // With BuyBeerSeparatly only the needed beers are bought; otherwise every buyable beer is.
      // Example: with 2 needed and 5 buyable it buys 2 or 5.
      var toBuy = Settings.BuyBeerSeparatly ? beersNeeded : buyable;
      if (Settings.BuyBeerSeparatly)
        Info(Resources.LogBeerBuyBegin);
      else
        InfoFmt(Resources.LogBeerBuyAll, toBuy);
      for (var i = 0; i < toBuy; i++)
      {
        // The buyable count is re-read before every purchase. A shortfall or a failed purchase
        // stops the loop with false.
        if (Tavern.MaxBuyableBeer() < 1)
        {
          Warn(Resources.LogBeerNoBeerLeft);
          return false;
        }
        if (!BuyBeer())
          return false;
        InfoFmt(Resources.LogBeerBuyProgress, i + 1, toBuy);
      }
      return true;
    }

    private int BeersFor(double requiredAlu)
      => (int)Math.Ceiling((requiredAlu - Account.ALU) / 20.0);

    private void HandleFullInventory()
    {
      Warn(Resources.LogQuestInventoryFull);
      // Ignore and any other setting only log the warning.
      switch (Settings.TavernInventoryFull)
      {
        case InventoryFullHandling.Wait:
          NextTavernCheck = DateTime.Now.AddMinutesRandom(10, 12);
          break;
        case InventoryFullHandling.DoCityGuard:
        case InventoryFullHandling.DoCityguardIfMirror:
          // Both city guard options start a one-hour shift.
          StartCityGuard(1);
          break;
      }
    }

    private void TrainSkillsAfterAdventure()
    {
      if (Settings.ShouldDoSkilling(SkillTimeMode.AfterEachQuest))
        new SkillTrainer(Account).Skill(Account.EffectiveGold, int.MaxValue, true);
    }
    // tavern end

    // work
    private void DoCityGuard()
    {
      if (!CanDoCityGuard())
        return;
      if (Settings.ShouldDoSkilling(SkillTimeMode.BeforeCityGuard))
        new SkillTrainer(Account).Skill(Account.EffectiveGold, int.MaxValue, true);
      // WorkHours is recorded only when a positive shift is started; zero hours starts nothing.
      var workHours = CalculateWorkHours();
      if (Account.Guild != null && Settings.ShouldUpgradeGuildBeforeCityGuard(workHours))
        Account.upgradeGuildBuildings();
      if (workHours > 0)
      {
        StartCityGuard(workHours);
        Account.WorkHours = workHours;
      }
    }

    private int CalculateWorkHours()
    {
      // While a gold event is near, the full 10 hours are worked, bypassing the window, quest
      // start and sleep constraints.
      if (Settings.TownWatchEventAware && IsGoldEventApproaching(Account.Server.CurrentTime))
      {
        Info(string.Format(Resources.LogGoldEventCityGuard, MaxWorkHours), LogSource.CityGuard);
        return MaxWorkHours;
      }
      return CalculateWorkHours(
          Account.Server.CurrentTime.TimeOfDay,
          Settings.TownWatchWindow,
          Settings.TownWatchHours,
          Settings.TavernQuestStart,
          GlobalSettings.Settings.SleepNight,
          GlobalSettings.Settings.SleepNightWindow
      );
    }

    internal static bool IsGoldEventApproaching(DateTime serverTime)
    {
      // Only an event that has not started yet counts, and it must begin within 10 hours of
      // serverTime.
      if (EventSchedule.GetNextEvent(EventEffect.GloriousGoldGalore, serverTime) is { } next
          && next.StartDate > serverTime)
        return next.StartDate - serverTime <= GoldEventLookahead;
      return false;
    }

    internal static int CalculateWorkHours(
        TimeSpan nowTime,
        TimeSpan townWatchFrom,
        TimeSpan townWatchUntil,
        int townWatchHours,
        TimeSpan tavernQuestStart,
        bool sleepNight,
        TimeSpan sleepNightStart,
        TimeSpan sleepNightEnd
    ) => CalculateWorkHours(
        nowTime,
        new TimeWindow(townWatchFrom, townWatchUntil),
        townWatchHours,
        tavernQuestStart,
        sleepNight,
        new TimeWindow(sleepNightStart, sleepNightEnd)
    );

    internal static int CalculateWorkHours(
        TimeSpan nowTime,
        TimeWindow workWindow,
        int targetWorkHours,
        TimeSpan adventureStartTime,
        bool enableSleepSchedule,
        TimeWindow sleepWindow
    )
    {
      // The constraints run in order on the target, and the result is rounded half away from zero
      // and clamped to 0..10. Example: target 8, now 07:00, quest start 10:00, no window and sleep
      // off gives 3 hours.
      var result = TimeSpan.FromHours(Math.Min(targetWorkHours, MaxWorkHours));
      result = ConstrainByWorkWindow(result, nowTime, workWindow);
      result = ConstrainByQuestStart(result, nowTime, adventureStartTime);
      result = ConstrainBySleepSchedule(result, nowTime, sleepWindow, enableSleepSchedule);

      return (int)Math.Clamp(Math.Round(result.TotalHours, MidpointRounding.AwayFromZero), 0, MaxWorkHours);
    }

    internal static TimeSpan ConstrainByWorkWindow(
        TimeSpan desiredDuration,
        TimeSpan now,
        TimeWindow workWindow)
    {
      if (workWindow.IsUnrestricted)
        return desiredDuration;
      // Inside the window the shift is cut at the window's end. TimeWithinDay keeps End minus now
      // positive when End is earlier in the day than now.
      if (workWindow.Contains(now))
      {
        var endDuration = now + desiredDuration > workWindow.End
            ? TimeWithinDay(workWindow.End - now)
            : desiredDuration;
        return endDuration;
      }
      // Outside a window whose start is before its end, the result is the time until the window
      // opens. Example: window 08:00–16:00 at 06:00 gives 26 hours, wrapped to 2; at 18:00 it
      // gives 14, later clamped to 10. Other windows return their full length.
      if (workWindow.Start < workWindow.End)
        return WrapIntoDay(workWindow.Start - now + OneDay);
      return workWindow.TotalDuration;
    }

    /// <summary>
    /// An unset (zero) quest start leaves the duration alone; otherwise the time until the next
    /// quest start caps it. Example: start 10:00 at 11:00 gives 23 hours.
    /// </summary>
    internal static TimeSpan ConstrainByQuestStart(TimeSpan workDuration, TimeSpan now, TimeSpan questStart)
      => questStart == UnsetTime
          ? workDuration
          : WrapIntoDay(questStart - now + OneDay).MinVal(workDuration);

    internal static TimeSpan ConstrainBySleepSchedule(
        TimeSpan workDuration,
        TimeSpan now,
        TimeWindow sleepWindow,
        bool enableSleepSchedule = true)
    {
      if (!enableSleepSchedule || sleepWindow.IsUnrestricted)
        return workDuration;
      // If the shift would end inside the sleep window, an account already sleeping works until
      // the window ends. An awake one works whole hours up to 5 minutes before sleep begins.
      // Example: sleep 23:00–07:00, now 18:00, 8 hours ending at 02:00 becomes floor(4:55) = 4
      // hours.
      var wasSleeping = sleepWindow.Contains(now);
      if (sleepWindow.Contains(WrapIntoDay(now + workDuration)))
      {
        workDuration = wasSleeping
            ? WrapIntoDay(sleepWindow.End - now)
            : TimeSpan.FromHours(
                Math.Floor(TimeWithinDay(sleepWindow.Start - SleepBuffer - now).TotalHours));
      }

      // While sleeping, the duration is raised to at least the time until the sleep window ends.
      if (wasSleeping)
        workDuration = workDuration.MaxVal(WrapIntoDay(sleepWindow.End - now + OneDay));

      return workDuration;
    }

    /// <summary>
    /// Brings a difference between two times of day into 0 to 24 hours, so 40 minutes stays 40
    /// minutes and -1 hour becomes 23 hours.
    /// </summary>
    private static TimeSpan TimeWithinDay(TimeSpan difference)
      => TimeSpan.FromTicks((difference + OneDay).Ticks % OneDay.Ticks);

    /// <summary>
    /// Callers add a day to a time difference first, so a difference from minus 23 to under plus 24
    /// hours lands in 0 to 24 hours: 1 hour ahead stays 1 hour, and 1 hour behind becomes 23.
    /// Without that added day, anything under an hour gains a day.
    /// </summary>
    private static TimeSpan WrapIntoDay(TimeSpan duration)
    {
      if (duration >= OneDay)
        return duration - OneDay;
      if (duration < OneHour)
        return duration + OneDay;
      return duration;
    }

    private bool CanDoCityGuard()
    {
      // City guard needs the setting on, an idle account and, when NoTownWatchBeforeTenArenaWins
      // is set, ArenaXP of at least 10.
      if (!Settings.TownWatch)
        return false;
      if (Account.CurrentAction != ActionType.None)
        return false;
      if (Settings.NoTownWatchBeforeTenArenaWins && Account.ArenaXP < 10)
        return false;
      return true;
    }

    public Response StartCityGuard(int hours)
    {
      var r = Account.Send(new CityGuardCommand(hours));
      if (r.Error != null)
        Error(string.Format(Resources.LogCityGuardStartFailed, r.Error), LogSource.CityGuard);
      else
        Info(string.Format(Resources.LogCityGuardStarted, hours), LogSource.CityGuard);

      return r;
    }

    public Response CollectCityGuard()
    {
      // Returns null without a request while locked or still busy. Busy time is checked again
      // after Account.update refreshes it.
      if (_cityGuardLock >= DateTime.Now)
        return null;
      if (Account.BusyUntil >= DateTime.Now)
        return null;
      Account.update();
      if (Account.BusyUntil >= DateTime.Now || Account.CurrentAction != ActionType.Work)
        return null;
      var r = Account.Send(new FinishCityGuardCommand());
      switch (r.Error)
      {
        case null:
          Account.update();
          break;
        // This error leads to a fresh login and one more finish attempt only if the account still
        // shows finished work. If that also fails, a trace entry is sent, collection is locked for
        // an hour and the failed retry response is returned.
        case "you are not working":
          Account.login(true);
          if (Account.CurrentAction != ActionType.Work || Account.BusyUntil >= DateTime.Now)
            break;
          var repeat = Account.Send(new FinishCityGuardCommand());
          if (repeat.Error == null)
            return repeat;

          new LogEntry(LogSource.Core, LogWeight.Trace, "Invalid city guard", "", null, false, false, false, "")
            .send("");

          Account.Log.Error(Resources.LogCityGuardInvalidState, LogSource.CityGuard);
          _cityGuardLock = DateTime.Now.AddHours(1);
          return repeat;
        default:
          Account.Log.Error(string.Format(Resources.LogCityGuardCollectFailed, r.Error), LogSource.CityGuard);
          // Other errors lock collection for 5 to 10 minutes.
          _cityGuardLock = DateTime.Now.AddMinutesRandom(5, 10);
          break;
      }
      return r;
    }

    public Response StopCityGuard()
    {
      var r = Account.Send(new StopWorkCommand());
      if (r.Error != null)
        Error(string.Format(Resources.LogCityGuardStopFailed, r.Error), LogSource.CityGuard);
      // Account state is refreshed whether or not the stop succeeded.
      Account.update();
      return r;
    }
    // work end
  }
}
