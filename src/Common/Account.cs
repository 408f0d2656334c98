using TorleLix.Exceptions;

namespace TorleLix.Common;

/// <summary>
/// One game character run by the bot: its settings block, its server session, its game state (see
/// Account.Data.cs) and the cycle that runs its taskers.
/// </summary>
public partial class Account : GuildPlayer
{
    /// <summary>
    /// Longest pause between two rounds of the cycle; a busy account wakes up earlier when its
    /// action ends.
    /// </summary>
    private static readonly TimeSpan RoundPause = TimeSpan.FromMinutes(1);

    private readonly Lock _loginLock = new();
    private readonly Lock _cycleLock = new();
    private CancellationTokenSource? _cycleStop;
    private Thread? _cycleThread;
    private DateTime _pausedUntil;

    /// <param name="settings">The account's block of the ini file.</param>
    /// <param name="fromIni">The block was read from the ini file (not built for a new account).</param>
    public Account(Settings settings, bool fromIni) : base(Server.GetOrCreateServer(settings.Address))
    {
        Settings = settings;
        Name = settings.User;
        Log = new Log(settings.Block, settings.Notify);
        Bag = new Bag(this);
        Blacksmith = new Blacksmith(this);
        Tavern = new Tavern(this);
        Toilet = new Toilet(this);
        Underworld = new Underworld(this);
        Mailbox = new MailBox(this);
        WheelOfFortune = new WheelOfFortune(this);
        Achievements = new Achievements(this);
        DungeonCollection = new DungeonCollection(this);
        Fortress = new Fortress(this);
        PetCollection = new PetCollection(this);
        DiceGame = new DiceGame(this);
        WorldBoss = new WorldBoss(this);
        Taskers = new AccountTaskers(this);
    }

    public Settings Settings { get; }

    /// <summary>
    /// The account's identity: its ini block name.
    /// </summary>
    public string Identifier => Settings.Block;

    public Log Log { get; }

    public AccountTaskers Taskers { get; }

    public string CharacterName => Name;

    public string SessionID
    {
        get => Settings.SessionID;
        set => Settings.SessionID = value;
    }

    /// <summary>
    /// Failed sends per command string (Server blocks a command after many failures when cautious).
    /// </summary>
    public Dictionary<string, int> FailedCommands { get; } = new();

    /// <summary>
    /// Logged in, or logging in (the login itself is sent as a logged-in account).
    /// </summary>
    public bool IsLoggedIn { get; private set; }

    public bool IsStarted { get; private set; }

    /// <summary>
    /// Started, logged in and not paused.
    /// </summary>
    public bool IsActive => IsStarted && IsLoggedIn && DateTime.Now >= _pausedUntil;

    public bool Initialised => IsLoaded;

    public override string ToString() => Identifier;

    #region session

    /// <summary>
    /// Logs in through the server (password or SSO). With <paramref name="invalidate"/> the old
    /// session id is dropped first. An SSO failure raises the bot's link error event and is rethrown.
    /// </summary>
    public (bool success, Response? response) login(bool invalidate = false)
    {
        lock (_loginLock)
        {
            if (invalidate)
                SessionID = new string('0', 32);
            IsLoggedIn = true;
            try
            {
                var (success, response) = Server.Login(this);
                IsLoggedIn = success;
                return (success, response);
            }
            catch (SsoException)
            {
                IsLoggedIn = false;
                Bot.CurrentBot.InvokeSfAccountLinkErrorEvent(this);
                throw;
            }
            catch
            {
                IsLoggedIn = false;
                throw;
            }
        }
    }

    /// <summary>
    /// Ends the session; requests still on their way end with a NotLoggedInException, and a running
    /// cycle ends.
    /// </summary>
    public void logout()
    {
        IsLoggedIn = false;
        _cycleStop?.Cancel();
    }

    public Response Send(ICommand cmd) => Server.Send(this, cmd);

    /// <summary>
    /// Re-reads the own state; the response applies it to the account.
    /// </summary>
    public void update() => Send(new PollCommand());

    #endregion
    #region cycle

    /// <summary>
    /// Starts the account's cycle on its own thread and returns: it logs in when needed, then runs
    /// the taskers round by round until stopped, logged out or cancelled.
    /// </summary>
    public void start(CancellationToken cancellationToken = default)
    {
        lock (_cycleLock)
        {
            if (IsStarted)
                return;
            IsStarted = true;
            _cycleStop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = _cycleStop.Token;
            _cycleThread = ThreadManager.NewThread(() => RunCycle(token), "Account cycle: " + Identifier);
            _cycleThread.Start();
        }
    }

    /// <summary>
    /// Ends the cycle. Without <paramref name="force"/> the current round is finished first;
    /// with it the running request is interrupted.
    /// </summary>
    public void stop(bool force = false)
    {
        Thread? thread;
        lock (_cycleLock)
        {
            _cycleStop?.Cancel();
            thread = _cycleThread;
        }
        if (thread is null || thread == Thread.CurrentThread)
            return;
        if (force)
            thread.Interrupt();
        else
            thread.Join();
    }

    /// <summary>
    /// The cycle does nothing for the given minutes.
    /// </summary>
    public void Pause(int minutes)
    {
        _pausedUntil = DateTime.Now.AddMinutes(minutes);
        Log.Info($"Paused until {_pausedUntil:t}", LogSource.Account);
    }

    /// <summary>
    /// Aborts the running quest or city guard.
    /// </summary>
    public void cancelCurrentAction()
    {
        if (CurrentAction == ActionType.Quest)
            Taskers.Adventure.StopQuest();
        else if (CurrentAction == ActionType.Work)
            Taskers.Adventure.StopCityGuard();
    }

    private void RunCycle(CancellationToken token)
    {
        try
        {
            Taskers.MoneySaver.Reset();
            while (!token.IsCancellationRequested)
            {
                if (DateTime.Now < _pausedUntil)
                {
                    Wait(_pausedUntil, token);
                    continue;
                }
                if (!IsLoggedIn && !login().success)
                {
                    Wait(DateTime.Now.AddMinutes(Math.Max(1, GlobalSettings.Settings.RelogWaitTime)), token);
                    continue;
                }
                if (!IsLoaded)
                {
                    update();
                    IsLoaded = true;
                }
                RunRound(token);
                var now = DateTime.Now;
                Wait(BusyUntil > now && BusyUntil < now + RoundPause ? BusyUntil : now + RoundPause, token);
            }
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (NotLoggedInException)
        {
        }
        finally
        {
            lock (_cycleLock)
            {
                IsStarted = false;
                _cycleThread = null;
            }
        }
    }

    /// <summary>
    /// One round: every tasker entry; each checks its own settings and timers.
    /// </summary>
    private void RunRound(CancellationToken token)
    {
        var t = Taskers;
        ItemType[] unlockItems = [ItemType.Resource, ItemType.HeartOfDarkness, ItemType.WheelOfFortuneV2,
            ItemType.ToiletKey, ItemType.QuickSandGlass, ItemType.Gral];
        Action[] steps =
        [
            () => Array.ForEach(unlockItems, t.Item.UseUnlockItems),
            t.Adventure.DoAdventure, t.Toilet.DoToilet, t.DiceGame.DoDiceGame,
            t.Reward.SpinWheelOfFortune, t.Reward.GetStNicholasAchievement, t.Reward.OpenRewardMail,
            t.Reward.CollectAdventCalendar, t.Reward.CollectTaskRewards, t.WebShop.ClaimFreeMushroom,
            () => t.Item.OptimizeEquipment(), t.Item.BuySpecialItems, t.Item.GiveItemToWitch, t.Item.DoInsertGems,
            t.Item.DoEnchanting, () => t.Potion.DoUsePotions(),
            t.Blacksmith.DoUpgradePlayerEquipment, t.Blacksmith.DoUpgradeCompanionEquipment, t.Blacksmith.DoDismantling,
            t.Mount.DoMount, t.WorldBoss.DoWorldBoss,
            t.Fortress.CollectResources, t.Fortress.DoAttack, t.Fortress.DoUnitUpgrade, t.Fortress.DoUnitTraining,
            t.Fortress.DoBuildingUpgrade, t.Fortress.DoGemSearch,
            t.Underworld.CollectResources, t.Underworld.DoLures, t.Underworld.DoBuildingUpgrade, t.Underworld.DoUnitUpgrades,
            t.Guild.ReadyGuildFights, t.Guild.FightGuildPortal, t.Guild.StartGuildAttacks, t.Guild.DoHydraFights,
            t.Pet.DoFeedPets, t.Pet.UnlockPetFeature, t.Pet.DoPetArenaFight, t.Pet.DoJuiceProduction,
            t.LegendaryDungeon.DoLegendaryDungeon
        ];
        foreach (var step in steps)
        {
            if (token.IsCancellationRequested || DateTime.Now < _pausedUntil)
                return;
            try
            {
                step();
            }
            catch (Exception e) when (e is not (ThreadInterruptedException or NotLoggedInException))
            {
                Log.Error($"{step.Method.Name} failed", LogSource.Account, e);
            }
        }
    }

    private static void Wait(DateTime until, CancellationToken token)
    {
        var span = until - DateTime.Now;
        if (span > TimeSpan.Zero)
            token.WaitHandle.WaitOne(span);
    }

    #endregion
    #region money

    public int SavingsCount => Taskers.MoneySaver.SavingsCount;

    /// <summary>
    /// Gold less everything that is being saved for.
    /// </summary>
    public double EffectiveGold => Gold - Taskers.MoneySaver.SavingsExcept(null);

    /// <summary>
    /// Gold that the given usage may spend: its own savings count, the others' are withheld.
    /// </summary>
    public double AvailableGold(MoneyUsage usage) => Gold - Taskers.MoneySaver.SavingsExcept(usage);

    public bool CanAfford(double price, MoneyUsage usage) => AvailableGold(usage) >= price;

    public bool SaveMoney(MoneyUsage usage, double amount, string description, ItemEquipPos? forSlot = null)
        => Taskers.MoneySaver.SaveMoney(usage, amount, description, forSlot);

    public void ClearSavings(MoneyUsage usage) => Taskers.MoneySaver.ClearSavings(usage);

    #endregion

    /// <summary>
    /// Donates to the guild buildings: treasure, instructor, then guild pet.
    /// </summary>
    public void upgradeGuildBuildings()
    {
        Guild.UpgradeTreasureOfGold(this);
        Guild.UpgradeMaster(this);
        Guild.UpgradeGuildPet(this);
    }
}
