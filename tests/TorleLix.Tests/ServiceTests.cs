/*
 * Integration tests for the bot's service side: mail notifications, error reports, update download
 * and installation, bot status, the event schedule and database persistence. They run against the
 * hosts reached through Harness.StandIn.Hosts. Most tests change process-wide GlobalSettings or
 * shared host lists, and each puts the old values back in a finally block so later tests see
 * unchanged state. Results that arrive on other threads are polled with WaitFor. Each read of a
 * shared host list goes through Snapshot. Markers built from a new Guid let a test pick its own
 * entries out of lists that other tests also fill.
 */
using TorleLix.Api;
using TorleLix.Common;
using TorleLix.Notifications;
using TorleLix.Updater;
using TorleLix.Utilities;

namespace TorleLix.Tests;

/// <summary>Mail notifications, error reports, updates, bot status, event schedule and the database.</summary>
public class ServiceTests
{
    /// <summary>
    /// Shared by every test in the process; its lists are filled from other threads, so they are
    /// read here only through Snapshot.
    /// </summary>
    private static Stubs.OtherHosts Hosts => Harness.StandIn.Hosts;

    /// <summary>
    /// Calls probe every 100 ms, seconds * 10 times, and returns the first non-null result. With
    /// the default of 20 that is 200 tries, about 20 s plus probe time, before the
    /// TimeoutException. The class constraint makes the null pattern a plain presence check.
    /// </summary>
    private static async Task<T> WaitFor<T>(Func<T?> probe, int seconds = 20) where T : class
    {
        for (var i = 0; i < seconds * 10; i++)
        {
            if (probe() is { } found)
                return found;
            await Task.Delay(100);
        }
        throw new TimeoutException("nothing arrived at the stand-in");
    }

    private static T[] Snapshot<T>(List<T> list)
    {
        // Copies the list while holding a lock on the list itself, the same object the tests lock
        // for Hosts.Events, so LINQ then runs over a private copy instead of a list a writer may
        // be changing.
        lock (list) return [.. list];
    }

    // The bot's own scheduler mails the account's log entries once NOTIFY.* asks for it.
    [Fact]
    public async Task Log_mail_of_an_account_reaches_the_mail_api_through_the_bots_scheduler()
    {
        var acc = Harness.LoginNewAccount("svcmail");
        var g = GlobalSettings.Settings;
        // All three settings are saved together so the finally block can restore them whatever
        // assertion fails.
        var (email, type, interval) = (g.NotifyEmail, g.NotifyType, g.NotifyInterval);
        // The Guid makes the entry text unique, so no mail from another test or an earlier entry
        // can satisfy the probe.
        var marker = "T7 log mail " + Guid.NewGuid();
        try
        {
            g.NotifyEmail = "svc@example.org";
            g.NotifyType = NotifyType.Email;
            // The entry is already in the log before NotifyInterval drops to one second, so the
            // first fast tick can find it.
            acc.Log.writeLog(marker, LogWeight.Warn, LogSource.Core, null!, true);
            g.NotifyInterval = TimeSpan.FromSeconds(1);

            var mail = await WaitFor(() => Snapshot(Hosts.Mails).OfType<TorleLixLogNotification>()
                .FirstOrDefault(m => m.Entries.Any(e => e.Entry == marker)));
            Assert.Equal("svc@example.org", mail.Receiver);
            // The account name comes back upper-cased: user "svcmail" appears as "SVCMAIL".
            Assert.Equal("SVCMAIL", mail.Entries.Single(e => e.Entry == marker).Account);
            // The flag on the log entry itself is expected to be set once the mail has gone out.
            Assert.True(acc.Log.GetEntries().Single(e => e.Entry == marker).SentNotification);
            // Sent once: the next ticks do not mail the entry again.
            await Task.Delay(2500);
            Assert.Single(Snapshot(Hosts.Mails).OfType<TorleLixLogNotification>(), m => m.Entries.Any(e => e.Entry == marker));
        }
        finally
        {
            g.NotifyInterval = interval;
            g.NotifyType = type;
            g.NotifyEmail = email;
        }
    }

    /// <summary>
    /// TimeProvider whose UtcNow runs Shift ahead of the system clock, so the progress source can
    /// be moved forward in time without waiting.
    /// </summary>
    private sealed class ShiftedClock : TimeProvider
    {
        public TimeSpan Shift { get; set; }
        public override DateTimeOffset GetUtcNow() => base.GetUtcNow() + Shift;
    }

    // The progress mail carries the gain against the database baseline and is sent once a day.
    [Fact]
    public async Task Progress_mail_reports_the_gain_since_the_stored_baseline_once()
    {
        var acc = Harness.LoginNewAccount("svcprogress");
        // Stores the current values as the baseline before the experience rises, so the mail can
        // report exactly the difference.
        DatabaseManager.SaveProgress(acc);
        // Changes only the game-side character; the account sees the new experience after the poll
        // on the next line.
        Harness.StandIn.Game.Characters["svcprogress"].Experience += 500;
        Assert.True(acc.Send(new PollCommand()).IsSuccess);
        // LAST_PROGRESS_SENT is cleared so a progress mail is due for this run.
        DatabaseManager.SetRuntimeInfo("LAST_PROGRESS_SENT", "");

        var g = GlobalSettings.Settings;
        var (email, progressOn) = (g.NotifyEmail, g.SendProgress);
        var clock = new ShiftedClock();
        // The source sees only this account and the shifted clock. The scheduler below gets a log
        // source with no accounts, so any progress mail comes from this pair.
        var progress = new ProgressNotificationSource(() => [acc], clock);
        clock.Shift = TimeSpan.FromMinutes(6); // past the warm-up
        // A scheduler of its own, separate from the bot's; the finally block calls UpdateInterval
        // with TimeSpan.Zero on it, which is how this test shuts it down.
        NotificationScheduler scheduler = new(TorleLixApi.Mail, new LogNotificationSource(() => []), progress);
        try
        {
            g.NotifyEmail = "svc@example.org";
            g.SendProgress = true;
            // Ticks every 300 ms, so the mail comes well inside the WaitFor window.
            scheduler.UpdateInterval(TimeSpan.FromMilliseconds(300));

            var mail = await WaitFor(() => Snapshot(Hosts.Mails).OfType<TorleLixProgressNotification>()
                .FirstOrDefault(m => m.Accounts.Any(a => a.Identifier == "SVCPROGRESS")));
            // 500 is exactly the experience added after the baseline was saved.
            Assert.Equal(500, mail.Accounts.Single(a => a.Identifier == "SVCPROGRESS").Xp);
            Assert.Equal(DateTime.Now.Date.AddDays(-1), DateTime.Parse(DatabaseManager.GetRuntimeInfo("LAST_PROGRESS_SENT")));
            // 1.5 s is about five more 300 ms ticks; the send-once-a-day rule has to keep the
            // count at one.
            await Task.Delay(1500);
            Assert.Single(Snapshot(Hosts.Mails).OfType<TorleLixProgressNotification>(), m => m.Accounts.Any(a => a.Identifier == "SVCPROGRESS"));
        }
        finally
        {
            scheduler.UpdateInterval(TimeSpan.Zero);
            g.SendProgress = progressOn;
            g.NotifyEmail = email;
        }
    }

    // An error entry is reported by itself (SEND_ERRORMESSAGES=YES), once; a refused command too.
    [Fact]
    public async Task Error_entries_and_server_errors_reach_the_error_api()
    {
        var acc = Harness.LoginNewAccount("svcerror");
        var g = GlobalSettings.Settings;
        var send = g.SendErrorMessages;
        var marker = "T7 error " + Guid.NewGuid();
        try
        {
            g.SendErrorMessages = SendErrorMessage.YES;
            // With SendErrorMessages at YES, an Error-weight entry is reported before writeLog
            // returns, as the Sent check on the next line shows.
            var entry = acc.Log.writeLog(marker, LogWeight.Error, LogSource.Core, null!, false);
            Assert.True(entry.Sent);
            // Sending the same entry a second time must not add a report; the Single below counts
            // both attempts.
            entry.send();
            var reports = Snapshot(Hosts.ErrorReports).Where(r => r.Entry.Entry == marker).ToArray();
            Assert.Single(reports);
            // The report carries the HWID from the global settings.
            Assert.Equal(g.HWID, reports[0].HWID);
            // The account's settings go along anonymized: no block name, user, password or session.
            var settings = reports[0].Settings!;
            Assert.Contains("URL=" + Harness.GameHost, settings);
            Assert.DoesNotContain("[SVCERROR]", settings);
            Assert.DoesNotContain("PASSWORD=", settings);
            Assert.DoesNotContain("USER=", settings);
            Assert.DoesNotContain(acc.SessionID, settings);
        }
        finally
        {
            g.SendErrorMessages = send;
        }

        // The stand-in refuses to delete a mail that is not there.
        Assert.True(acc.Send(new DeleteMailCommand(987654)).IsError);
        // Server error reports arrive on another thread, hence WaitFor. The account name is
        // upper-cased, and the command is named without its Command suffix.
        var report = await WaitFor(() => Snapshot(Hosts.ServerErrorReports)
            .FirstOrDefault(r => r.Account == "SVCERROR" && r.Command == "DeleteMail"));
        // The text is the refusal as the server returned it.
        Assert.Equal("cannot do this right now", report.Error);
    }

    /// <summary>
    /// Update file system that really lists, copies and deletes in a directory but only records
    /// Start and Exit, so the test process is neither replaced nor ended. processPath plays the
    /// path of the running executable.
    /// </summary>
    private sealed class TempDirFileSystem(string processPath) : IUpdateFileSystem
    {
        public List<string> Started { get; } = [];
        public int? ExitCode { get; private set; }
        public string? ProcessPath => processPath;
        public IReadOnlyList<string> ListFiles(string directory) => Directory.GetFiles(directory);
        public void Copy(string source, string destination) => File.Copy(source, destination, true);
        public void Delete(string file) => File.Delete(file);
        public void Start(string path) => Started.Add(path);
        public void Exit(int code) => ExitCode = code;
    }

    // A newer offered build is downloaded as update{N}.<running file name>, and the installer starts it next time.
    [Fact]
    public async Task Offered_update_is_downloaded_and_started_by_the_installer_at_the_next_start()
    {
        Harness.EnsureStarted();
        // File name of the running test host; update files are named after it.
        var binary = Path.GetFileName(Environment.ProcessPath)!;
        // One patch above the running build, so the offer counts as newer.
        var next = BaseProgram.PatchVersion + 1;
        // Expected download location: the application directory, under the name UpdateFileNames
        // builds from the version and the binary name.
        var target = Path.Combine(AppContext.BaseDirectory, UpdateFileNames.UpdateFileName(next, binary));
        byte[] build = [1, 2, 3, 4, 5];
        var offer = Hosts.OfferedUpdate;
        string? dir = null;
        var feature = "T7 feature " + Guid.NewGuid();
        // The changelog text carries a Guid so the log check below finds this run's entry and no
        // other.
        Hosts.OfferedUpdate = new() { Version = $"6.{next}.0.0", Bytes = build, Changelog = new() { ["Neuerungen"] = feature } };
        try
        {
            // After the check, the bytes on disk must equal the offered build, and the changelog
            // must appear in the general log.
            await TorleLixApi.Updates.CheckAsync(false);
            Assert.Equal(build, File.ReadAllBytes(target));
            Assert.Contains(Log.GeneralLog.GetEntries(), e => e.Entry.Contains(feature));

            // The installer, run in a temp dir that holds the original, an older copy and the download.
            dir = Directory.CreateTempSubdirectory("torlelix-update").FullName;
            // One-byte file playing the installed executable, to be either kept or overwritten.
            var original = Path.Combine(dir, binary);
            File.WriteAllBytes(original, [9]);
            var older = Path.Combine(dir, UpdateFileNames.UpdateFileName(BaseProgram.PatchVersion - 1, binary));
            File.WriteAllBytes(older, [8]);
            var staged = Path.Combine(dir, Path.GetFileName(target));
            File.Copy(target, staged);
            // Installer runs as the original. It is expected to start the newer staged download,
            // exit with code 0, run the close callback and delete the update file of the older
            // patch.
            var fs = new TempDirFileSystem(original);
            var closed = false;
            // closed records whether the callback passed to Execute ran.
            new UpdateInstaller(fs).Execute(() => closed = true);
            Assert.Equal([staged], fs.Started);
            Assert.Equal(0, fs.ExitCode);
            Assert.True(closed);
            Assert.False(File.Exists(older));

            // A staged copy of the running version copies itself over the original and restarts it.
            var current = Path.Combine(dir, UpdateFileNames.UpdateFileName(BaseProgram.PatchVersion, binary));
            File.WriteAllBytes(current, [7]);
            // Here the process path is the staged copy of the running version. The installer is
            // expected to copy it over the original, so byte 7 replaces 9, and then start the
            // original.
            var fs2 = new TempDirFileSystem(current);
            new UpdateInstaller(fs2).Execute();
            Assert.Equal([original], fs2.Started);
            Assert.Equal([7], File.ReadAllBytes(original));
            // A staged copy of another version refuses to install itself.
            Assert.ThrowsAny<Exception>(() => new UpdateInstaller(new TempDirFileSystem(staged)).Execute());
        }
        finally
        {
            Hosts.OfferedUpdate = offer;
            // Removes the download from the application directory; the other update test asserts
            // that no update* file is there.
            File.Delete(target);
            if (dir != null)
                Directory.Delete(dir, true);
        }
    }

    // A new notice of a new version is shown once, news are merged and the version is stored.
    [Fact]
    public async Task Bot_status_shows_a_new_notice_once_and_merges_the_news()
    {
        Harness.EnsureStarted();
        var status = Hosts.BotStatus;
        // These values are saved because RefreshAsync writes into the host status, the global
        // AppVersion and the persisted user agent.
        var (notice, version, agent) = (status.Notice, status.AppVersion, UserAgents.GetDefaultUserAgent());
        var shown = new List<string>();
        // shown.Add collects every notice the service displays, so the test can count them.
        var service = new BotStatusService(TorleLixApi.Resources, shown.Add);
        try
        {
            status.Notice = "T7 notice " + Guid.NewGuid();
            // A version seven above the local AppVersion makes the notice belong to a new version.
            status.AppVersion = GlobalSettings.Settings.AppVersion + 7;
            status.News["t7"] = "T7 news";
            status.UserAgent = "T7 agent";

            // First refresh: the notice is shown, the news entry merged, the version stored in the
            // settings and the host's user agent taken over as the default.
            Assert.NotNull(await service.RefreshAsync());
            Assert.Equal([status.Notice], shown);
            Assert.Contains(service.News, n => n.Key == "t7" && n.Value == "T7 news");
            Assert.Equal(status.AppVersion, GlobalSettings.Settings.AppVersion);
            Assert.Equal("T7 agent", UserAgents.GetDefaultUserAgent());

            // Second refresh with the same notice and version: nothing more is shown, and the news
            // key appears once rather than twice.
            Assert.NotNull(await service.RefreshAsync());
            Assert.Single(shown);
            Assert.Single(service.News, n => n.Key == "t7");
        }
        finally
        {
            status.Notice = notice;
            status.AppVersion = version;
            status.News.Remove("t7");
            status.UserAgent = null;
            // The user agent is put back through the persisted setting that the refresh changed.
            TorleLix.Properties.Settings.Default.LastUserAgent = agent;
        }
    }

    // The schedule is fetched from the event host and read by the tavern's gold-event check.
    [Fact]
    public async Task Event_schedule_gives_the_next_event_and_the_tavern_sees_a_near_gold_event()
    {
        Harness.EnsureStarted();
        var now = DateTime.Now;
        // The gold event starts three hours from now and lasts 24 hours.
        var gold = new EventSchedule.ScheduledEvent("T7 gold", now.AddHours(3), now.AddHours(27), [EventEffect.GloriousGoldGalore]);
        // Events is shared with the host side, so it is changed only under its own lock.
        lock (Hosts.Events) Hosts.Events.Add(gold);
        try
        {
            // The schedule is fetched again after the change, so GetNextEvent sees the new event.
            await EventSchedule.UpdateEvents();
            Assert.Equal("T7 gold", EventSchedule.GetNextEvent(EventEffect.GloriousGoldGalore, now)?.Name);
            // The XP event is one the host lists by itself.
            Assert.Equal("Stand-in XP event", EventSchedule.GetNextEvent(EventEffect.ExceptionalXpEvent, now)?.Name);
            // At now + 4 h the gold event has already started, so it is no longer the next one,
            // and no later gold event exists.
            Assert.Null(EventSchedule.GetNextEvent(EventEffect.GloriousGoldGalore, now.AddHours(4)));
            // Now lies three hours before the gold event, which counts as approaching. Twelve
            // hours earlier, 15 hours before the start, it does not.
            Assert.True(AdventureTasker.IsGoldEventApproaching(now));
            Assert.False(AdventureTasker.IsGoldEventApproaching(now.AddHours(-12)));
        }
        finally
        {
            lock (Hosts.Events) Hosts.Events.Remove(gold);
            // Fetched again after removal so later tests no longer see the event.
            await EventSchedule.UpdateEvents();
        }
    }

    // What the database keeps survives a new context.
    [Fact]
    public void Database_keeps_runtime_info_guild_messages_dismantle_count_and_progress()
    {
        var acc = Harness.LoginNewAccount("svcdb");
        DatabaseManager.SetRuntimeInfo("T7_INFO", "one");
        // Setting the same key a second time leaves only the latest value.
        DatabaseManager.SetRuntimeInfo("T7_INFO", "two");
        Assert.Equal("two", DatabaseManager.GetRuntimeInfo("T7_INFO"));
        Assert.Equal("", DatabaseManager.GetRuntimeInfo("T7_MISSING"));

        // Eight hex digits of a Guid keep the guild name short but unique.
        var name = "T7 guild " + Guid.NewGuid().ToString("N")[..8];
        var guild = new Guild(name, acc.Server);
        // The history comes newest first.
        guild.UpdateGuildChat("10:01 bob:§ there/10:00 alice:§ hello");
        // Adds a whisper so the round trip also covers the WhisperMessage type and its
        // isRealWhisper flag.
        guild.Messages!.Add(new WhisperMessage("carol", "psst", name, "01.02.2026", "10:02", "alice", true));
        DatabaseManager.SaveGuildMessages(guild);
        // Loaded through a new Guild of the same name and server, so nothing can come from the
        // first object's memory.
        var loaded = DatabaseManager.LoadGuildMessages(new Guild(name, acc.Server));
        // Compares the lists element by element and in order.
        Assert.Equal(guild.Messages, loaded);
        Assert.True(Assert.IsType<WhisperMessage>(loaded[^1]).isRealWhisper);

        var day = new DateTime(2026, 12, 1, 8, 0, 0);
        DatabaseManager.SetDismantledItemCount(acc, day, 7);
        // The count comes back together with its day as one tuple.
        Assert.Equal((day, 7), DatabaseManager.GetDismantledItemCount(acc));

        DatabaseManager.SaveProgress(acc);
        // A day ahead lies after the snapshot just saved, so the baseline holds the account's
        // current experience and level.
        var baseline = DatabaseManager.GetBaseline(acc, DateTime.Now.AddDays(1));
        Assert.NotNull(baseline);
        Assert.Equal(acc.Experience, baseline.Xp);
        Assert.Equal(acc.Level, baseline.Level);
    }

    /// <summary>
    /// Returns an exception with a real stack trace. Both calls below throw from this same line, so
    /// only their messages differ.
    /// </summary>
    private static Exception ThrownAtOnePlace(string message)
    {
        try { throw new InvalidOperationException(message); }
        catch (Exception e) { return e; }
    }

    // No auto report unless YES; one failure is reported once whatever its text; NO silences server errors.
    [Fact]
    public void Error_reports_follow_the_send_setting_and_report_one_failure_once()
    {
        var acc = Harness.LoginNewAccount("svcerrorrules");
        var g = GlobalSettings.Settings;
        var send = g.SendErrorMessages;
        var id = Guid.NewGuid().ToString();
        try
        {
            // With Ask, nothing is sent automatically: the entry stays unsent and no report
            // arrives.
            g.SendErrorMessages = SendErrorMessage.Ask;
            var asked = acc.Log.writeLog("T7 asked " + id, LogWeight.Error, LogSource.Core, null!, false);
            Assert.False(asked.Sent);
            Assert.DoesNotContain(Snapshot(Hosts.ErrorReports), r => r.Entry.Entry == "T7 asked " + id);

            g.SendErrorMessages = SendErrorMessage.YES;
            // Two warnings whose exceptions come from the same place but carry different texts
            // must give one report. Both entries contain id, so the Single below counts them
            // together.
            acc.Log.writeLog("T7 first " + id, LogWeight.Warn, LogSource.Dungeon, ThrownAtOnePlace("first " + id), false);
            acc.Log.writeLog("T7 second " + id, LogWeight.Warn, LogSource.Dungeon, ThrownAtOnePlace("second " + id), false);
            Assert.Single(Snapshot(Hosts.ErrorReports), r => r.Entry.Entry.Contains(id));

            g.SendErrorMessages = SendErrorMessage.NO;
            // Count of this account's server reports before the refused command.
            var before = Snapshot(Hosts.ServerErrorReports).Count(r => r.Account == "SVCERRORRULES");
            Assert.True(acc.Send(new DeleteMailCommand(987655)).IsError);
            // Waiting for something that should not come cannot use WaitFor; one second gives a
            // report time to arrive if one were sent.
            Thread.Sleep(1000);
            Assert.Equal(before, Snapshot(Hosts.ServerErrorReports).Count(r => r.Account == "SVCERRORRULES"));
        }
        finally
        {
            g.SendErrorMessages = send;
        }
    }

    // A log that writes straight to disk and cannot open its file keeps the one error in memory.
    [Fact]
    public void A_direct_log_whose_file_cannot_be_opened_keeps_the_error_once()
    {
        var name = "unopenable" + Guid.NewGuid().ToString("N");
        // A directory named like the log file makes logs/<name>.log impossible to open as a file.
        Directory.CreateDirectory(Path.Combine("logs", name + ".log"));

        // The test expects the failure while the log is constructed, as it writes straight to
        // disk.
        var log = new Log(name, notify: false, writeDirectlyToDisk: true);

        // The resource format is filled with an empty argument, so only its fixed start is
        // compared. Single checks the error is kept exactly once.
        Assert.StartsWith(string.Format(TorleLix.Properties.Resources.WriteLogFileError, ""), Assert.Single(log.GetEntries()).Entry);
    }

    // No download of the running version, and none at all with UPDATE_CONSOLE=0.
    [Fact]
    public async Task Update_check_downloads_nothing_for_the_running_version_or_when_console_updates_are_off()
    {
        Harness.EnsureStarted();
        var g = GlobalSettings.Settings;
        var auto = g.AutomaticConsoleUpdate;
        // The request list is shared by all tests, so each check compares counts taken before and
        // after.
        var downloads = () => Snapshot(Harness.StandIn.Requests).Count(r => r.Contains("/updates/download"));
        var latest = () => Snapshot(Harness.StandIn.Requests).Count(r => r.Contains("/updates/latest"));
        var offer = Hosts.OfferedUpdate;
        try
        {
            // Offer equal to the running version: the check asks for the latest version but must
            // download nothing.
            Hosts.OfferedUpdate = new() { Version = BaseProgram.FullVersion, Bytes = [1] };
            var (d, l) = (downloads(), latest());
            await TorleLixApi.Updates.CheckAsync(false);
            Assert.Equal(l + 1, latest());
            Assert.Equal(d, downloads());

            Hosts.OfferedUpdate = new() { Version = $"6.{BaseProgram.PatchVersion + 2}.0.0", Bytes = [1] };
            // With console updates off, a newer offer is not even asked for: the latest counter
            // stays at l + 1 and no update file appears.
            g.AutomaticConsoleUpdate = false;
            await TorleLixApi.Updates.CheckAsync(false);
            Assert.Equal(l + 1, latest());
            Assert.Empty(Directory.GetFiles(AppContext.BaseDirectory, "update*"));
        }
        finally
        {
            g.AutomaticConsoleUpdate = auto;
            Hosts.OfferedUpdate = offer;
        }
    }

    // A running event is not the next one; of two coming events the earlier wins.
    [Fact]
    public async Task Next_event_is_the_earliest_one_not_yet_started()
    {
        Harness.EnsureStarted();
        var now = DateTime.Now;
        // running began an hour ago, early runs from +6 h to +8 h, and late from +9 h to +20 h.
        EventSchedule.ScheduledEvent running = new("T7 running", now.AddHours(-1), now.AddHours(5), [EventEffect.GloriousGoldGalore]),
            late = new("T7 late", now.AddHours(9), now.AddHours(20), [EventEffect.GloriousGoldGalore]),
            early = new("T7 early", now.AddHours(6), now.AddHours(8), [EventEffect.GloriousGoldGalore, EventEffect.ExceptionalXpEvent]);
        lock (Hosts.Events) Hosts.Events.AddRange([running, late, early]);
        try
        {
            await EventSchedule.UpdateEvents();
            // running has already begun, so early, the nearest event that has not started, wins
            // over late.
            Assert.Equal("T7 early", EventSchedule.GetNextEvent(EventEffect.GloriousGoldGalore, now)?.Name);
            // At +7 h early is under way, which leaves late.
            Assert.Equal("T7 late", EventSchedule.GetNextEvent(EventEffect.GloriousGoldGalore, now.AddHours(7))?.Name);
            Assert.Equal(now.AddHours(6), EventSchedule.GetNextEvent(EventEffect.GloriousGoldGalore, now)!.StartDate);
        }
        finally
        {
            // Removes every event carrying the test prefix, including any left behind by an
            // earlier failure.
            lock (Hosts.Events) Hosts.Events.RemoveAll(e => e.Name.StartsWith("T7 "));
            await EventSchedule.UpdateEvents();
        }
    }

    // A new snapshot seals the open one, and the baseline is the sealed one, not the newest values.
    [Fact]
    public void Progress_baseline_is_the_sealed_snapshot_before_the_day()
    {
        var acc = Harness.LoginNewAccount("svcdbhistory");
        // First snapshot, holding the old experience.
        DatabaseManager.SaveProgress(acc);
        var xp = acc.Experience;
        Harness.StandIn.Game.Characters["svcdbhistory"].Experience += 300;
        Assert.True(acc.Send(new PollCommand()).IsSuccess);
        Assert.Equal(xp + 300, acc.Experience);
        // Second snapshot with 300 more experience.
        DatabaseManager.SaveProgress(acc);

        // Both one minute ahead and three days back give the first snapshot's experience, never
        // the newer value.
        Assert.Equal(xp, DatabaseManager.GetBaseline(acc, DateTime.Now.AddMinutes(1))!.Xp);
        Assert.Equal(xp, DatabaseManager.GetBaseline(acc, DateTime.Now.AddDays(-3))!.Xp);
        using var db = new BotDbContext();
        // DateTo null marks the open snapshot; the next line checks that the account has exactly
        // one.
        var id = db.AccountHistories.Single(h => h.Xp == xp + 300 && h.DateTo == null).AccountId;
        Assert.Single(db.AccountHistories, h => h.AccountId == id && h.DateTo == null);
    }
}
