/*
 * Keeps the single bot instance that owns every loaded game account and the SSO accounts read from
 * the ini file. CurrentBot builds it lazily and then calls load, which drops in-memory accounts
 * whose ini section is gone, adds SSO sections, then adds character sections that pass validation.
 * The account list is guarded by a reader-writer lock, and ThreadSafeAccounts hands out array
 * snapshots, so the bulk operations (login, start, stop, pause, cancel) iterate a copy while other
 * threads add or remove accounts. An ini reload reruns load, and changes are reported through the
 * account events.
 */
using System.Collections.Immutable;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using TorleLix.Api;
using TorleLix.Notifications;
using TorleLix.Properties;
using TorleLix.SSO;

namespace TorleLix.Common;

public class Bot
{
    /// <summary>
    /// Guards Accounts: readers copy it under the reader lock, while add and remove take the writer
    /// lock.
    /// </summary>
    private readonly ReaderWriterLock _lock = new();
    private static Bot? _bot;
    /// <summary>
    /// False while the constructor runs, because _bot is only assigned after construction finishes
    /// inside CurrentBot.
    /// </summary>
    internal static bool IsReady => _bot != null;
    public readonly List<SfAccount> SfAccounts = new();
    public List<Account> Accounts { get; } = new();

    private readonly NotificationScheduler _notifications;

    private Bot()
    {
        // Both notification sources get a lambda instead of a list, so each run reads a fresh
        // snapshot of the accounts.
        _notifications = new(
            TorleLixApi.Mail,
            new LogNotificationSource(() => ThreadSafeAccounts),
            new ProgressNotificationSource(() => ThreadSafeAccounts, TimeProvider.System));
        Guild.load();
        // alle 45 Minuten Stats updaten
        StatsTimer = new(45 * 60 * 1000);
        // The stored progress is the baseline of the daily progress mail.
        StatsTimer.Elapsed += (_, _) =>
        {
            // The timer fires every 45 minutes (45 * 60 * 1000 = 2,700,000 ms). Only accounts that
            // are both logged in and loaded are saved, and a failure is logged per account so the
            // remaining accounts are still saved.
            foreach (Account acc in ThreadSafeAccounts.Where(a => a.IsLoggedIn && a.IsLoaded))
            {
                try { Utilities.DatabaseManager.SaveProgress(acc); }
                catch (Exception e) { Log.GeneralLog.Warn("Could not save progress", LogSource.Database, e); }
            }
        };
        StatsTimer.Start();
        // Handle Loading / Readyness on main thread, allowing the gui to update.
        BaseProgram.Instance.ProcessMessageLoop();

        GlobalSettings.Settings.OnChanged += Settings_OnChanged;
        // Called once by hand so the notification interval is applied at startup, not only after
        // the first settings change.
        Settings_OnChanged(null, null);
        // Handle Loading / Readyness on main thread, allowing the gui to update.
        BaseProgram.Instance.ProcessMessageLoop();

        // Subscribed last, so an ini reload reruns load only once the rest of the bot is set up.
        IniFile.Instance.OnReload += IniFile_OnReload;
    }

    public static Bot CurrentBot
    {
        get
        {
            if (_bot is null)
            {
                _bot = new();
                // load runs after _bot is assigned, so validateAccountsInIni can use _bot while
                // backups are checked.
                if (!_bot.load())
                {
                    // RestoreBackup is given validateAccountsInIni to judge backup files; only
                    // when it reports success is the ini reloaded, otherwise the original file
                    // stays in use.
                    if (IniFile.Instance.RestoreBackup(IniFile.Instance.FileName, validateAccountsInIni))
                    {
                        Log.GeneralLog.writeLog("Loaded backup because the original Acc.ini was considered invalid!", LogWeight.HeavyError, LogSource.Core);
                        IniFile.Instance.Reload();
                    }
                    else
                    {
                        Log.GeneralLog.writeLog("Tried loading backups, but all were considered invalid so I go with the original one.", LogWeight.HeavyError, LogSource.Core);
                    }
                }
            }
            return _bot;
        }
    }

    /// <summary>
    /// Loads the given file into a separate IniFile and accepts it only if every section passes
    /// validateAccountSection, stopping at the first failing section. Sections whose name matches
    /// an account already loaded pass without the address check.
    /// </summary>
    private static bool validateAccountsInIni(string inifilename)
    {
        IniFile foundIni = new(false);
        foundIni.Load(inifilename);
        var allValid = true;
        foreach(var section in foundIni.Sections)
        {
            if(!_bot!.validateAccountSection(section))
            {
                allValid = false;
                break;
            }
        }
        foundIni.Close();
        return allValid;
    }

    public event EventHandler<GenericEventArgs<System.Tuple<Account, TypeOfAccountChange>>>? OnAccountStatusChanged;
    public event EventHandler<GenericEventArgs<KeyValuePair<Account, bool>>>? OnAddAccount;
    public event EventHandler<GenericEventArgs<Account>>? OnRemoveAccount;
    public event EventHandler<GenericEventArgs<Account>>? OnSfAccountLinkError;
    private System.Timers.Timer StatsTimer { get; }

    private void IniFile_OnReload(object? sender, EventArgs e)
    {
        load();
    }

    /// <summary>
    /// Removal runs first against the current ini, then SSO and character sections are added.
    /// Sections already present are skipped, so repeated calls on reload only apply the difference.
    /// </summary>
    public bool load()
    {
        // Delete accounts which are in memory, but NOT in the ini.
        foreach (var account in ThreadSafeAccounts)
        {
            // An account whose Block has no ini section left is logged out, removed from the list
            // and announced through OnRemoveAccount.
            if (IniFile.Instance.GetSection(account.Settings.Block) == null)
            {
                account.logout();
                deleteAccountInternal(account);
                OnRemoveAccount?.Invoke(this, new() { Value = account });
            }
        }

        LoadSfAccountsFromIni();
        loadAllCharactersFromIni();
        // Now allow the GUI to process.
        BaseProgram.Instance.ProcessMessageLoop();
        return true;
    }

    private void LoadSfAccountsFromIni()
    {
        foreach (var s in IniFile.Instance.Sections)
        {
            // Like character sections, an SSO section already in the list is not added again.
            if (isIniBlockSsoBlock(s) && !SfAccounts.Any(a => a.Settings?.Block == s.Name))
            {
                var credentials = SfAccountCredentials.Parse(s.GetKey("CREDENTIALS")!.Value);
                // A CREDENTIALS value that Parse cannot read yields null; the section is logged
                // and skipped so the other SSO sections still load.
                if (credentials == null)
                {
                    Log.GeneralLog.Error("Ini file contained an invalid sf-account: " + s.Name, LogSource.Core);
                    continue;
                }
                // The IDENTIFIER key and the parsed credentials form the settings kept on the new
                // SfAccount.
                var sfSettings = new SfAccountSettings(s.GetKey("IDENTIFIER")!.Value, credentials);
                var account = new SfAccount(credentials) { Settings = sfSettings };
                SfAccounts.Add(account);
                BaseProgram.Instance.ProcessMessageLoop();
            }
        }
    }

    private void loadAllCharactersFromIni()
    {
        foreach (var s in IniFile.Instance.Sections)
        {
            // Do NOT delete them, speicherfunktion also speichert andere Accounts ohne diese zu löschen..
            if (!IniFile.isSpecialBlock(s.Name) && !ThreadSafeAccounts.Where(tmp => tmp.Settings.Block == s.Name).Any())
            {
                // account in the ini, but not in the list
                if (isIniBlockSsoBlock(s)) continue;
                // SSO sections are loaded by LoadSfAccountsFromIni instead; sections without an
                // address are logged at debug level and skipped.
                if (!validateAccountSection(s)) continue;
                var newAcc = new Account(new Settings(s.Name), true);
                // An account is only added with a resolved server, a non-empty address and a
                // non-empty server URL. addAccount runs with its defaults, so there is no login
                // check and no save, but Autologin still starts the account.
                if (newAcc.Server is not null && !string.IsNullOrEmpty(newAcc.Settings.Address) && !string.IsNullOrEmpty(newAcc.Server.Url))
                {
                    addAccount(newAcc);
                }
            }
            // Accounts should be loaded now. Lets give the GUI time to process that. We are not supposed to directly modifying the GUI list object.
            BaseProgram.Instance.ProcessMessageLoop();
        }
    }

    private bool validateAccountSection(IniFile.IniSection s)
    {
        if (!IniFile.isSpecialBlock(s.Name) && !ThreadSafeAccounts.Where(tmp => tmp.Settings.Block == s.Name).Any())
        {
            // The ini key name for the address is read from the SettingAttribute on
            // Settings.Address via reflection, so the check follows whatever key that attribute
            // declares.
            string? keyName = typeof(Settings).GetProperty("Address")
                ?.GetCustomAttributes(inherit: false)
                .OfType<SettingAttribute>()
                .FirstOrDefault()?.Key;
            // Only new, non-special sections reach this check; a missing key and an empty value
            // both count as an empty address.
            if(string.IsNullOrEmpty(s.GetKey(keyName!)?.Value))
            {
                string s1 = $"Couldn't add account because of empty adress on {s.Name}{Environment.NewLine}Debug:{s.Name}, ini section stuff count: {s.Keys.Count}{Environment.NewLine}StackTrace: {Environment.StackTrace}";
                Log.GeneralLog.writeLog(s1, LogWeight.Debug, LogSource.Core);
                return false;
            }
        }
        return true;
    }

    private static bool isIniBlockSsoBlock(IniFile.IniSection s) => s.Name.StartsWith("SSO:");

    [Obsolete("GlobalSettings.Settings benutzen")]
    public GlobalSettings Settings
    {
        get { return GlobalSettings.Settings; }
    }

    public Account[] ThreadSafeAccounts
    {
        get
        {
            // A timeout of -1 waits without limit. Callers get a copy, so later adds and removes
            // do not change an array already handed out.
            this._lock.AcquireReaderLock(-1);
            try
            {
                return this.Accounts.ToArray();
            }
            finally
            {
                this._lock.ReleaseReaderLock();
            }
        }
    }

    private void Settings_OnChanged(object? sender, SettingsChangedEventArgs e)
    {
        _notifications.UpdateInterval(GlobalSettings.Settings.NotifyInterval);
    }

    /// <summary>
    /// Logs in all Accounts
    /// </summary>
    public void loginAllAccounts()
    {
        foreach (var acc in this.ThreadSafeAccounts)
        {
            if ( ! acc.IsLoggedIn )
            {
                // log in silently.
                ThreadManager.NewThread(delegate()
                {
                    // Each account that is not logged in gets its own named thread, so logins run
                    // in parallel and the loop returns at once.
                    acc.login();
                }, "Login for Account: " + acc.Identifier)?.Start();
            }
        }
    }

    public void logoutAllAccounts(IProgress<ProgressEventArgs>? progress = null, bool force = false)
    {
        for (int i = 0; i < ThreadSafeAccounts.Length; i++)
        {
            var account = ThreadSafeAccounts[i];
            if (account.IsLoggedIn)
            {
                // Percent is (i + 1) * 100 / count with integer division: with 3 accounts it
                // reports 33, 66 and 100. Only logged-in accounts report progress, and each is
                // stopped before it is logged out.
                progress?.Report(
                    new ProgressEventArgs(
                        Resources.StoppingAccounts,
                        string.Format(Resources.Stopping, account),
                        (i + 1) * 100 / ThreadSafeAccounts.Length,
                        false));
                account.stop(force);
                account.logout();
            }
        }
    }

    /// <summary>
    /// Starts all Accounts
    /// </summary>
    public void startAllAccounts()
    {
        // This is NOT the real GAME start, I hate this naming.
        foreach (var acc in this.ThreadSafeAccounts)
        {
            // Starts happen one after another with a LoginWaitTime pause on the calling thread
            // before each, so this call blocks for roughly that pause times the number of accounts
            // not yet started.
            if (! acc.IsStarted)
            {
                // log in silently.
                Thread.Sleep(GlobalSettings.Settings.LoginWaitTime);
                ThreadManager.NewThread(delegate(CancellationToken cancellationToken)
                {
                    // Wait until account is loaded
                    acc.start(cancellationToken);
                    // The thread stays alive, polling once a second, until the account is loaded
                    // or the token is cancelled.
                    while (!acc.IsLoaded && !cancellationToken.IsCancellationRequested)
                    {
                        Thread.Sleep(1000);
                    }
                }, "Login for Account: " + acc.Identifier).Start();
            }
        }
    }

    public void stopAllAccounts(IProgress<ProgressEventArgs>? progress = null, bool force = false)
    {
        for (int i = 0;  i < ThreadSafeAccounts.Length; i++)
        {
            var acc = ThreadSafeAccounts[i];
            if (acc.IsStarted)
            {
                progress?.Report(
                    new ProgressEventArgs(
                        Resources.StoppingAccounts,
                        string.Format(Resources.Stopping, acc),
                        (i + 1) * 100 / ThreadSafeAccounts.Length,
                        false));
                acc.stop(force);
            }
        }
    }

    /// <summary>
    /// Bricht die aktuelle Aktion aller eingeloggten Konten ab, mit einer zufälligen Wartezeit zwischen den Konten
    /// </summary>
    public void CancelAllActions()
    {
        Random random = new();
        foreach (var acc in this.ThreadSafeAccounts)
        {
            if (acc.IsLoggedIn)
            {
                acc.cancelCurrentAction();
            }
            // Min and Max put the bounds in order even when MinWaitTime exceeds MaxWaitTime, and
            // Random.Next excludes the upper bound. The pause follows every account, whether it is
            // logged in or not.
            Thread.Sleep(random.Next(Math.Min(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime), Math.Max(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime)));
        }
    }

    /// <summary>
    /// Add a Account to be manged by the Bot. Changes are saved to the inifile.
    /// </summary>
    public (bool success, Response? response) addAccount(Account acc, bool checkLogin = false, bool save = false)
    {
        // Without checkLogin the account is added at once and, with Autologin, started on a
        // separate thread. With checkLogin it is added only after a successful login, is not
        // auto-started, and the login response is returned either way.
        if (!checkLogin)
        {
            addAccountInternal(acc, save);
            if (acc.Settings.Autologin)
            {
                ThreadManager.NewThread(() => { startAccount(acc); }, "startAccount-" + acc.Identifier, false).Start();
            }

            return new(true, null);
        }
        else
        {
            var (success, response) = acc.login();
            if (success)
            {
                addAccountInternal(acc, save);
            }

            return new(success, response);
        }
    }

    public void startAccount(Account acc)
    {
        // This is NOT the real GAME start, I hate this naming.
        lock ("InitialAccountStart")
        {
            // log in silently.
            Thread.Sleep(GlobalSettings.Settings.LoginWaitTime);
            // String literals are interned, so every caller locks the same object; concurrent
            // starts are serialized and each waits LoginWaitTime before spawning its start thread.
            ThreadManager.NewThread(delegate() { acc.start(); }, "startAccountDirectly").Start();
        }
    }

    public void deleteAllAccounts()
    {
        // ReaderWriterLock lets the thread that holds the writer lock also take the reader lock
        // inside ThreadSafeAccounts, so the snapshot can be taken here. OnRemoveAccount handlers
        // run while the writer lock is held.
        this._lock.AcquireWriterLock(-1);
        try
        {
            foreach (var acc in this.ThreadSafeAccounts)
            {
                this.Accounts.Remove(acc);
                if (OnRemoveAccount is not null)
                {
                    OnRemoveAccount(this, new() { Value = acc });
                }
            }
            this.Accounts.Clear();
        }
        finally
        {
            this._lock.ReleaseWriterLock();
        }
    }

    private void addAccountInternal(Account acc, bool save)
    {
        this._lock.AcquireWriterLock(-1);
        try
        {
            this.Accounts.Add(acc);
        }
        finally
        {
            this._lock.ReleaseWriterLock();
        }

        // Events are raised after the writer lock is released, so handlers can read
        // ThreadSafeAccounts. The save flag is passed to OnAddAccount and also decides whether an
        // ini save is requested.
        OnAddAccount?.Invoke(this, new() { Value = new(acc, save) });
        this.InvokeAccountChangedEvent(acc, TypeOfAccountChange.DeleteAdd);

        if (save)
        {
            IniFile.Instance.RequestSave();
        }
    }

    private void deleteAccountInternal(Account acc)
    {
        this._lock.AcquireWriterLock(-1);
        try
        {
            this.Accounts.Remove(acc);
        }
        finally
        {
            this._lock.ReleaseWriterLock();
        }
    }

    public void deleteAccount(Account acc)
    {
        // Accounts not in the list are ignored. The order is: stop, log out, leave the list,
        // delete the settings, notify, and request an ini save.
        if (this.ThreadSafeAccounts.Contains(acc))
        {
            acc.stop();
            acc.logout();
            this.deleteAccountInternal(acc);
            acc.Settings.delete();
            if (OnRemoveAccount is not null)
            {
                OnRemoveAccount(this, new() { Value = acc });
            }
            this.InvokeAccountChangedEvent(acc, TypeOfAccountChange.DeleteAdd);
            IniFile.Instance.RequestSave();
        }
    }

    public void InvokeAccountChangedEvent(Account acc, TypeOfAccountChange typeChange)
    {
        if (OnAccountStatusChanged is not null)
        {
            OnAccountStatusChanged(this, new() { Value = new(acc, typeChange) });
        }
    }

    public void InvokeSfAccountLinkErrorEvent(Account acc)
    {
        OnSfAccountLinkError?.Invoke(this, new() { Value = acc });
    }

    /// <summary>
    /// Pausiert alle ausgewählten Konten
    /// </summary>
    /// <param name="minutes">Minuten zu pausieren</param>
    public void Pause(int minutes)
    {
        foreach (Account acc in ThreadSafeAccounts)
        {
            // Only started accounts are paused; the others are left as they are.
            if (acc.IsStarted)
            {
                acc.Pause(minutes);
            }
        }
    }

    /// <summary>
    /// Sendet sofort die Wächter in die Mine
    /// </summary>
    /// <param name="hours">Stunden, die die Wächter arbeiten sollen</param>
    public void StartCityGuardNow(int hours)
    {
        foreach (Account acc in ThreadSafeAccounts)
        {
            if (acc.IsLoggedIn)
            {
                // Each logged-in account drops its current action, waits a random time, sends the
                // guard out for the given hours, and waits again before the next account.
                acc.cancelCurrentAction();

                SFTools.SleepRandom(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime);
                acc.Taskers.Adventure.StartCityGuard(hours);
                SFTools.SleepRandom(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime);
            }
        }
    }

    public Account? findAccount(string identifier)
    {
        // Matches Block case-insensitively against the accounts of CurrentBot rather than this
        // instance.
        return CurrentBot.ThreadSafeAccounts.FirstOrDefault(a => string.Equals(a.Settings.Block, identifier, StringComparison.OrdinalIgnoreCase));
    }
}
