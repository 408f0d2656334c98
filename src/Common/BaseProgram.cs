/*
 * Runs the application's startup, main-loop and shutdown for whichever host subclasses it. The
 * constructor handles update installation, working directory, config migration and HWID, then
 * starts fire-and-forget background loops (update checks, data preloads, event schedule, status
 * news) and the remote service, reporting progress through UpdateStatus. Start must come after
 * construction: it opens a lock file, reruns the given method after crashes until they come too
 * often, then releases the lock and stops the remote service in PrepareClose. InvokeEvent routes
 * event handlers onto UI threads through ISynchronizeInvoke or the Instance's Invoker, so Instance
 * must already be set.
 */
using TorleLix.Api;
using TorleLix.Properties;
using TorleLix.Updater;
using TorleLix.Utilities;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;

namespace TorleLix.Common;

public abstract class BaseProgram
{
    public const string FullVersion = "6.40.0.0";

    /// <summary>
    /// Captured once, on the thread that first touches this class's statics; IsMainThread compares
    /// the calling thread against it.
    /// </summary>
    private static readonly int MainThreadId = Environment.CurrentManagedThreadId;

    public static readonly int PatchVersion = int.Parse(FullVersion.Split('.')[1]);
    /// <summary>
    /// Kept open for the whole run so the lock file stays held; Start creates it and PrepareClose
    /// closes it and deletes the file.
    /// </summary>
    private StreamWriter? _lock;

    private const string LOCK_FILE_NAME = ".bot.lock";

    /// <summary>
    /// By default the action runs inline on the caller's thread. InvokeEventInternal sends handlers
    /// whose target isn't an ISynchronizeInvoke through this, so a UI host can replace it to
    /// marshal onto its own thread.
    /// </summary>
    public Action<Action> Invoker { get; set; } = a => a();

    /// <summary>
	/// This has to be called by some kind of main-init method after the app has determined its type
	/// </summary>
    /// <param name="type"></param>
    protected BaseProgram(AppType type)
    {
        try
        {
            // The installer gets a callback that closes the ini file. Any exception it throws is
            // only logged, and startup carries on.
            UpdateInstaller.RunAtStartup(() => IniFile.Instance.Close());
        }
        catch (Exception e)
        {
            Log.GeneralLog.writeLog("Update Error: " + e, LogWeight.UnderTrace, LogSource.Core);
        }

        UpdateStatus(Resources.StartupBase, Resources.StartupBaseStart, 5);

        // The current directory is set to AppRoot below, so relative paths such as "resources" and
        // the lock file resolve against the application folder.
        AppRoot = AppContext.BaseDirectory;

        // set the default connection limit very high
        ServicePointManager.DefaultConnectionLimit = int.MaxValue;

        // Set before any background task starts, because ShowMessage in the news handler and
        // InvokeEventInternal read Instance.
        Instance = this;
        StartTime = DateTime.Now;
        Type = type;

        Directory.SetCurrentDirectory(AppRoot);
        try
        {
            // make folder
            UpdateStatus(Resources.StartupBase,Resources.StartupExtract, 10);
            Log.GeneralLog.writeLog("Extract important files/directorys..", LogWeight.UnderTrace, LogSource.Core);

            if (!Directory.Exists("resources"))
                Directory.CreateDirectory("resources");

            GlobalSettings.MigrateUserConfig();
            var hwid = GlobalSettings.Settings.HWID;
            // Only an empty ID or one longer than 37 characters is regenerated; any other stored
            // value is kept.
            if (string.IsNullOrEmpty(hwid) || hwid.Length > 37)
            {
                //Only replace deprecated hwid
                GlobalSettings.Settings.HWID = Common.HWID.getHWID();
            }

            UpdateStatus(Resources.StartupBase,Resources.StartupLog, 13, true);
            Log.GeneralLog.writeLog("Startup BaseProgram.. ", LogWeight.UnderTrace, LogSource.Core);
            // Checks once right away, then hourly. The setting is read again after each wait, so
            // turning it off ends the loop after its next wake-up.
            _ = Task.Run(async () =>
            {
                await TorleLixApi.Updates.CheckAsync(type == AppType.WinForm);
                while (GlobalSettings.Settings.CheckHourlyUpdates)
                {
                    await Task.Delay(TimeSpan.FromHours(1));
                    await TorleLixApi.Updates.CheckAsync(type == AppType.WinForm);
                }
            });
            // Reading these lazy values on pool threads starts their loading early; the results
            // themselves are discarded.
            Task.Run(() => _ = Dungeons.PetDungeon.MonsterGlobalInfos.Value);
            Task.Run(() => _ = DungeonCollection.DungeonGlobalInfos.Value);
            Task.Run(() => _ = GuildRaidCollection.RaidGlobalInfos.Value);
            Task.Run(() => _ = GuildPortal.Monster);
            Task.Run(() => ServerList.GetServerInformation());

            // Refreshes the event schedule every six hours for the life of the process.
            Task.Run(async () =>
            {
                while (true)
                {
                    await EventSchedule.UpdateEvents();
                    await Task.Delay(TimeSpan.FromHours(6));
                }
            });

            // The maker's notice and news are refreshed hourly; a failed refresh waits for the next.
            BotStatusService botStatus = new(TorleLixApi.Resources);
            botStatus.NewsAdded += (_, e) => Instance.ShowMessage(e.Value.Value, Resources.MessageOfAdministrator, false);
            // Each refresh failure is caught and logged, so one bad refresh doesn't end the hourly
            // loop.
            Task.Run(async () =>
            {
                while (true)
                {
                    try { await botStatus.RefreshAsync(); }
                    catch (Exception e) { Log.GeneralLog.Warn("Bot status refresh failed", LogSource.Core, e); }
                    await Task.Delay(TimeSpan.FromHours(1));
                }
            });

            UpdateStatus(Resources.StartupBase,Resources.StartupRemote, 30);
            Log.GeneralLog.writeLog("Start ServiceImplementation..", LogWeight.UnderTrace, LogSource.Core);
            Remote.ServiceImplementation.Start();
        }
        catch (Exception e)
        {
            var logErr = new LogEntry(LogSource.Core, LogWeight.Error, "startup error", "startup error", e);
            logErr.send("");
        }

        UpdateStatus(Resources.StartupBase,Resources.StartupDone, 40);
        Log.GeneralLog.writeLog("Startup BaseProgram Done. ", LogWeight.UnderTrace, LogSource.Core);
    }

    /// <summary>
    /// Start clears this before each run and sets it after a crash. Setting it to true while the
    /// run method is working makes the loop run the method again once it returns.
    /// </summary>
    public static bool RestartAfterClose { get; set; }

    public static DateTime StartTime { get; private set; }

    public static AppType Type { get; private set; }

    public static BaseProgram Instance { get; private set; } = null!;

    public static string AppRoot { get; set; } = null!;

    public static bool IsMainThread => MainThreadId == Environment.CurrentManagedThreadId;

    public static string VersionIdentifier => $"TorleLix (Zalvavan v6.{PatchVersion})";

    public delegate void StatusUpdateHandler(ProgressEventArgs e);

    /// <summary>
    /// Occurs when [on update status].
    /// </summary>
    public static event StatusUpdateHandler OnUpdateStatus;

    /// <summary>
    /// Lock object used during shutdown to prevent multiple shutdown attempts from having conflicts
    /// </summary>
    private static Lock ShutdownLock { get; } = new();

    public static void InvokeEvent(System.ComponentModel.PropertyChangedEventHandler? handler, object? sender,
        System.ComponentModel.PropertyChangedEventArgs value)
    {
        if (handler != null) InvokeEventInternal(handler, sender, value);
    }

    public static void InvokeEvent(EventHandler? handler, object? sender, EventArgs value)
    {
        if (handler != null) InvokeEventInternal(handler, sender, value);
    }

    public static void InvokeEvent<T>(EventHandler<T>? handler, object? sender, T value)
    {
        if (handler != null) InvokeEventInternal(handler, sender, value);
    }

    /// <summary>
    /// Each subscriber is dispatched on its own, and each one's exception is logged separately, so
    /// a failing handler doesn't stop the rest.
    /// </summary>
    private static void InvokeEventInternal<T>(Delegate? handler, object? sender, T value)
    {
        if (handler == null) return;

        foreach (var currHandler in handler.GetInvocationList())
        {
            // A null target (static method) or one that isn't an ISynchronizeInvoke leaves this
            // null and goes through Instance.Invoker. The last branch is reached only for an
            // ISynchronizeInvoke target already on its own thread, or when Invoker is null.
            var syncInvoke = currHandler.Target as System.ComponentModel.ISynchronizeInvoke;

            try
            {
                //First option, if the Action stems from a ISynchronizeInvoke
                //Use the ISynchronizeInvoke as it is an invoke to a Winform GUI
                if (syncInvoke is { InvokeRequired: true }) syncInvoke.Invoke(currHandler, [sender, value]);
                //Second Option, if we have an Invoker defined (mostly for WPF)
                //Then we use this Invoker to Run the Action on the GUI
                else if (syncInvoke == null && Instance.Invoker != null)
                    Instance.Invoker.Invoke(() => currHandler.DynamicInvoke(sender, value));
                //Last Options, if the Action comes without a Target (Static Method) or a ISynchronizeInvoke we can't use
                //Just hope this event is Synchronizable by nature
                else currHandler.DynamicInvoke(sender, value);
            }
            catch (Exception ex)
            {
                Log.GeneralLog
                    .Debug($"Internal invocation error: {ex}");
            }
        }
    }

    //Not used here but BasePIC wants to overwrite this
    public virtual void ShowMessage(string message, string? title, bool error)
    {
        Console.WriteLine(message);
    }

    /// <summary>
    /// This is a lock object to guarantee save start
    /// </summary>
    /// <param name="methodToRun"></param>
    public void Start(Action methodToRun)
    {
        UpdateStatus(Resources.StartupBase,Resources.StartupApplication, 42);

        try
        {
            _lock = new StreamWriter(LOCK_FILE_NAME);
        }
        catch (Exception)
        {
            throw new AlreadyRunningException();
        }

        try
        {
            // Holds the start time of every run. After a crash, the method reruns unless more than
            // three runs started in the last ten minutes. Example: on the fourth crash within ten
            // minutes all four entries are recent, 4 > 3, so the exception is rethrown; on the
            // third crash it is restarted.
            List<DateTime> timings = [];

            UpdateStatus(Resources.StartupBase,Resources.StartupDatabase, 43);

            do
            {
                RestartAfterClose = false;
                try
                {
                    timings.Add(DateTime.Now);
                    _ = DatabaseManager.GetRuntimeInfo("INIT");
                    methodToRun();
                }
                catch (Exception ex)
                {
                    Log.GeneralLog.writeLog(ex.Message, LogWeight.Warn, LogSource.Core, ex);
                    if (timings.Count(t => DateTime.Now.Subtract(t).TotalMinutes < 10) > 3)
                    {
                        // The log is closed before rethrowing. The finally block below still runs
                        // PrepareClose, but the guild save and ini close after it are skipped.
                        Log.Close();
                        throw;
                    }

                    RestartAfterClose = true;
                }
            } while (RestartAfterClose);
        }
        finally
        {
            PrepareClose();
        }

        // Reached only when the loop ends without rethrowing.
        Guild.save();
        IniFile.Instance.Close();
        Log.Close();
    }

    public static string GetFileVersion()
    {
        return FullVersion;
    }

    public virtual void ProcessMessageLoop()
    {
    }

    /// <summary>
    /// Does nothing when nobody has subscribed.
    /// </summary>
    public static void UpdateStatus(string status, string substatus, double progress, bool couldTakeAWhile = false)
    {
        if (OnUpdateStatus != null)
        {
            var e = new ProgressEventArgs(status, substatus, progress, couldTakeAWhile);
            OnUpdateStatus(e);
        }
    }

    /// <summary>
    /// Called from Start's finally block and from both forced exits. It releases the
    /// single-instance lock, asks for settings to be saved and stops the remote service.
    /// </summary>
    private void PrepareClose()
    {
        if (_lock != null)
        {
            _lock.Close();
            File.Delete(LOCK_FILE_NAME);
        }

        IniFile.Instance.RequestSave();
        Remote.ServiceImplementation.Stop();
    }

    public void ForceClose(int code)
    {
        PrepareClose();
        // Environment.Exit doesn't return, so the first caller keeps the lock and any concurrent
        // ForceClose or ShutdownPC waits here instead of starting a second exit.
        using (ShutdownLock.EnterScope())
        {
            Environment.Exit(code);
        }
    }

    public void ShutdownPC()
    {
        // Picks the shutdown command by OS; on non-Windows it runs through sudo and needs that to
        // work without a prompt.
        var startInfo = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? new ProcessStartInfo("shutdown", "/s /t 0")
            : new ProcessStartInfo("sudo", "shutdown now");

        startInfo.CreateNoWindow = true;
        startInfo.UseShellExecute = false;

        Log.GeneralLog.writeLog(startInfo.FileName + " " + startInfo.Arguments, LogWeight.Debug);
        PrepareClose();
        using (ShutdownLock.EnterScope())
        {
            Process.Start(startInfo);
            Environment.Exit(0);
        }
    }
}
