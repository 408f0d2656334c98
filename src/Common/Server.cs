/*
 * Keeps one shared object per game server URL, holds the accounts that belong to it and sends
 * their requests through one sender per server, serialized by a lock. Login chooses either a
 * direct login command or the SSO path. Send wraps SendCommand with a daily relogin check,
 * server-error handling and exception handling, and each of these may relogin and resend.
 * SendCommand retries on network failures, empty replies and server-down replies, derives the
 * server clock offset from each reply's timestamp, and keeps per-command failure counts that can
 * block a command for cautious accounts. A static hourly timer updates the witch for every known
 * server through a random logged-in account.
 */
using System.Net;
using System.Runtime.ExceptionServices;
using System.Timers;
using TorleLix.Exceptions;
using TorleLix.SSO;
using TorleLix.Properties;
using static TorleLix.Common.SFTools;

namespace TorleLix.Common;

/// <summary>
/// Represents a game server.
/// </summary>
public sealed class Server : BaseClass, IComparable<Server>
{
    /// <summary>
    /// Keyed by the url string passed to GetOrCreateServer, not by the normalized Url, and also
    /// used as the lock for the registry.
    /// </summary>
    private static readonly Dictionary<string, Server> AllServer = [];
    /// <summary>
    /// Cached SSO character lists keyed by the lower-cased SSO username. The cache is shared by all
    /// servers and locked as a whole during SSO login, so SSO logins on different servers run one
    /// at a time.
    /// </summary>
    private static readonly Dictionary<string, List<SfAccountLinkedCharacter>> SsoChars = new();
    /// <summary>
    /// Created by the first Server constructed and shared by all of them; it fires hourly.
    /// </summary>
    private static System.Timers.Timer WitchTimer;

    public ServerCountry ServerCountry { get; }
    public string Url { get; }
    /// <summary>
    /// First label of the host; for example, "s1.example.net" gives "s1".
    /// </summary>
    public string ShortName => Url.Split('.', StringSplitOptions.None)[0];
    public string[] Parameters { get; private init; }
    public Witch Witch { get; }

    /// <summary>
    /// Local clock minus server clock, set from the timestamp of each parsed reply in SendCommand;
    /// it stays zero until the first such reply.
    /// </summary>
    public TimeSpan TimeDiff { get; private set; }

    /// <summary>
    /// Used for the new-day check in RequiresNewLogin and for the restart window in
    /// UpdateFailureStats.
    /// </summary>
    public DateTime CurrentTime => DateTime.Now - TimeDiff;

    /// <summary>
    /// Uses the dictionary indexer, so a Url that is missing from the server list throws
    /// KeyNotFoundException.
    /// </summary>
    public int GameServerId => ServerList.GetServerInformation().UrlToId[Url];

    /// <summary>
    /// Created lazily after the first successful login or the first Send.
    /// </summary>
    public HallOfFame HallOfFame { get; private set; }


    private readonly ServerRequestSender Sender;
    private readonly List<Account> accounts = [];
    /// <summary>
    /// Server time of the last reply that carried a session id. It keeps its default value until
    /// then, which stops RequiresNewLogin from reporting a new day.
    /// </summary>
    private DateTime LastLogin;

    private Server(string url) : base("Server")
    {
        Sender = new ServerRequestSender(url);
        // Url is the authority of the sender's parsed URL, so any scheme or path in the argument
        // is dropped.
        Url = Sender.ServerUrl.Authority;

        // Matches the list domain by prefix; a server that is absent from the list gets
        // SpecialServer.
        ServerCountry = ServerList.GetServerInformation().All.FirstOrDefault(s => s.Domain.StartsWith(Url))?.Country ?? ServerCountry.SpecialServer;

        Witch = new Witch();

        // Every server subscribes to the bot's account events, and the handlers filter by server.
        Bot.CurrentBot.OnAddAccount += CurrentBot_OnAddAccount;
        Bot.CurrentBot.OnRemoveAccount += CurrentBot_OnRemoveAccount;

        if (WitchTimer is null)
        {
            WitchTimer = new(TimeSpan.FromHours(1));
            WitchTimer.Elapsed += UpdateWitchForAllServers;
            WitchTimer.Start();
        }
    }

    public int CompareTo(Server other)
    {
        // Uses culture-sensitive string comparison; a null other sorts this server after it.
        return string.Compare(Url, other?.Url);
    }

    public Account[] GetAccounts(bool onlyLoggedIn = false)
    {
        lock (accounts)
        {
            // With onlyLoggedIn false the predicate is true for every account. The array is copied
            // under the lock, so callers can enumerate it freely.
            return accounts.Where(a => a.IsLoggedIn || !onlyLoggedIn).ToArray();
        }
    }

    public static List<Server> GetAllServers()
    {
        lock (AllServer)
            return AllServer.Values.ToList();
    }

    public DateTime GetLocalTime(long dt, int addMinutes = 0)
    {
        // Converts the Unix time to UTC and adds TimeDiff, which moves a server timestamp onto the
        // local clock; unset results are returned unchanged. Example: with a TimeDiff of 2 hours,
        // a server time of 10:00 becomes 12:00.
        var res = TimeReturnUnix2DateUtc(dt);
        if (res.IsSet())
        {
            res += TimeDiff;

            // Negative offsets are ignored.
            if (addMinutes > 0)
                res = res.AddMinutes(addMinutes);
        }

        return res;
    }

    public override string ToString()
    {
        return Url;
    }

    public Account GetRandomAccount(bool loggedIn = true)
    {
        // With loggedIn false every account qualifies.
        var a = GetAccounts().Where(a => !loggedIn || a.IsLoggedIn).ToList();
        // Returns null when no account qualifies.
        return a.Count == 0 ? null : a[Random.Shared.Next(a.Count)];
    }

    /// <summary>
    /// Runs on a timer thread. Servers whose witch has all roles unlocked, and servers with no
    /// logged-in account, are skipped.
    /// </summary>
    private static void UpdateWitchForAllServers(object sender, ElapsedEventArgs e)
    {
        foreach (var server in GetAllServers())
        {
            if (server.Witch.AllRolesUnlocked) continue;

            var acc = server.GetRandomAccount();
            if (acc is null) continue;

            TorleLix.Common.Witch.Update(acc);
        }
    }

    private void CurrentBot_OnRemoveAccount(object sender, GenericEventArgs<Account> e)
    {
        lock (accounts)
            accounts.Remove(e.Value);
    }

    private void CurrentBot_OnAddAccount(object sender, GenericEventArgs<KeyValuePair<Account, bool>> e)
    {
        var acc = e.Value.Key;
        lock (accounts)
        {
            // Only accounts whose Server is this instance are added, so each server ignores events
            // for other servers; duplicates are skipped.
            if (!accounts.Contains(acc) && acc.Server == this) accounts.Add(acc);
        }
    }


    #region Statics

    /// <summary>
    /// Creation and insertion happen under the AllServer lock, so concurrent callers with the same
    /// url get the same instance. param applies only when the server is first created and is
    /// ignored afterwards.
    /// </summary>
    public static Server GetOrCreateServer(string url, params string[] param)
    {
        lock (AllServer)
        {
            if (!AllServer.TryGetValue(url, out var server))
            {
                server = new(url)
                {
                    Parameters = param
                };
                AllServer.Add(url, server);
            }

            return server;
        }
    }

    #endregion

    #region Sending

    /// <summary>
    /// Adds the account even if no add event ran, resets its session, and then logs in through SSO
    /// or the direct command. A reply with a non-null sessionid counts as success: the method
    /// stores the id, requests an ini save and records the login time. Any other reply is returned
    /// with false.
    /// </summary>
    public (bool IsLoggedIn, Response Response) Login(Account acc)
    {
        lock (accounts)
        {
            if (!accounts.Contains(acc))
            {
                accounts.Add(acc);
            }
        }

        acc.Log.Info(Resources.LoggingIn, LogSource.Core);

        // Clears the stored session fields before any login request is built.
        ResetSession(acc);

        Response resp;

        if (acc.Settings.LoginSsoEnabled)
        {
            // The SSO account is found by matching its settings account id to this account's
            // configured SSO id.
            var ssoAcc = Bot.CurrentBot.SfAccounts.FirstOrDefault(a => a.Settings?.AccountId == acc.Settings.LoginSsoAccountId);

            if (ssoAcc is null)
                throw new SsoException("Account tried to login via SSO, but the referenced SSO account does not exist.");

            resp = DoSfAccountLogin(acc, ssoAcc);
        }
        else
        {
            // Goes through Send, so server errors and exceptions get the same handling as other
            // commands.
            resp = Send(acc, new LoginCommand(acc));
        }

        if (resp.TryGetValue("sessionid", out var sessionId) && sessionId is not null)
        {
            acc.Log.Info(Resources.LogLoggedIn, LogSource.RequestResponse);
            LastLogin = CurrentTime;
            acc.SessionID = sessionId;
            IniFile.Instance.RequestSave();
            HallOfFame ??= new(this);
            return (true, resp);
        }

        if (resp.ErrorType is ResponseType.ERR_LOGIN_FAILED_OR_PLAYERNOTFOUND)
        {
            acc.Log.Warn(Resources.LoginFailedCredentials, LogSource.Account);
        }

        return (false, resp);
    }

    /// <summary>
    /// Tries the cached character list first; if the login command built from it succeeds, that
    /// reply is returned without an SSO login. Otherwise the SSO account logs in, refetches its
    /// characters and caches them before the character login is sent. The async calls are blocked
    /// on while the SsoChars lock is held.
    /// </summary>
    private Response DoSfAccountLogin(Account acc, SfAccount sfAcc)
    {
        lock (SsoChars)
        {
            var key = sfAcc.Credentials.Username.ToLower();

            if (SsoChars.TryGetValue(key, out var existing))
            {
                // A character matches by game server id and by case-insensitive name.
                var charInfo = existing.FirstOrDefault(c => c.ServerId == GameServerId
                                                            && c.Name.Equals(acc.Name,
                                                                StringComparison.OrdinalIgnoreCase));

                if (charInfo is not null)
                {
                    var cmd = sfAcc.GetCharLoginCommand(charInfo);

                    if (cmd is not null)
                    {
                        var resp1 = Send(acc, cmd);

                        if (resp1.IsError)
                        {
                            // Dropping the entry forces the fresh character fetch below.
                            SsoChars.Remove(key);
                        }
                        else
                        {
                            return resp1;
                        }
                    }
                }
            }

            var loginSuccess = sfAcc.Login().GetAwaiter().GetResult();

            if (!loginSuccess)
            {
                throw new SsoException("Account tried to login via SSO, but failed.");
            }

            var characters = sfAcc.FetchCharacters().GetAwaiter().GetResult();
            if (characters is null)
            {
                throw new SsoException("SSO Account could not fetch characters");
            }

            // The old entry is removed first because Add throws on an existing key.
            SsoChars.Remove(key);
            SsoChars.Add(key, characters);

            var info = characters.FirstOrDefault(c => c.ServerId == GameServerId
                                                      && c.Name.Equals(acc.Name, StringComparison.OrdinalIgnoreCase));

            if (info is null)
            {
                throw new SsoException("Account tried to login via SSO, but character wasn't found.");
            }

            var command = sfAcc.GetCharLoginCommand(info);

            if (command is null)
            {
                throw new SsoException("Account tried to login via SSO, but an internal error occured.");
            }

            return Send(acc, command);
        }
    }

    /// <summary>
    /// Routes error replies and exceptions to their handlers; a reply that holds a sessionid
    /// refreshes LastLogin.
    /// </summary>
    public Response Send(Account acc, ICommand cmd)
    {
        // Relogs before the command once a new server day has begun.
        if (RequiresNewLogin(acc, cmd))
            acc.login(false);

        Response resp;

        try
        {
            resp = SendCommand(acc, cmd);

            if (resp.IsError)
            {
                resp = HandleBasicServerErrors(acc, cmd, resp);
            }
        }
        catch (Exception ex)
        {
            resp = HandleRequestException(acc, cmd, ex);
        }

        HallOfFame ??= new(this);
        if (resp["sessionid"] != null)
        {
            LastLogin = CurrentTime;
        }

        return resp;
    }

    /// <summary>
    /// Interruptions, web errors and NotLoggedInException are rethrown with their original stack
    /// through ExceptionDispatchInfo, and so are failures of login commands; attack commands get a
    /// synthetic error reply instead. Any other command causes one relogin and one resend through
    /// SendCommand, whose exceptions are not caught here.
    /// </summary>
    private Response HandleRequestException(Account acc, ICommand cmd, Exception ex)
    {
        if (ex is ThreadInterruptedException)
        {
            acc.Log.Warn(Resources.AccountStoppedDuringRequest, LogSource.Account);
            // Throw never returns, so the code below runs only for other exception types.
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        if (ex is WebException or NotLoggedInException)
        {
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        // Request commands are likely not finishable with multiple errors in a row, so we log them
        // to get some information what went wrong
        var msg = "Something went wrong sending a " + cmd.CommandName() + " command!\r\n" + ex.StackTrace;

        acc.Log.Error(msg, LogSource.RequestResponse, ex);

        // Errors here always break the cycle...
        if (cmd is AttackCommand)
        {
            return Response.CreateErrorResponse(acc, "no response", cmd);
        }

        if (cmd is LoginCommand or SFAccountCharLoginCommand)
        {
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        // ... else we relog once
        acc.login(true);

        return SendCommand(acc, cmd);
    }

    private Response HandleBasicServerErrors(Account acc, ICommand cmd, Response resp)
    {
        // Only two groups of errors are handled; every other error returns the reply unchanged.
        switch (resp.ErrorType)
        {
            case ResponseType.ERR_LOGIN_COUNT_TOO_LOW when cmd is LoginCommand:
                // For login commands the login is resent once, directly.
                return SendCommand(acc, new LoginCommand(acc));
            case ResponseType.ERR_SESSION_ID_EXPIRED or ResponseType.ERR_LOGIN_FAILED_OR_PLAYERNOTFOUND:
            {
                ResetSession(acc);

                if (cmd is AttackCommand)
                {
                    return Response.CreateErrorResponse(acc, "no response", cmd);
                }

                // Non-login commands relog first, unless the account is not logged in, in which
                // case a synthetic error is returned. Login commands are simply resent after the
                // reset.
                if (cmd is not (LoginCommand or SFAccountCharLoginCommand))
                {
                    if (!acc.IsLoggedIn)
                    {
                        acc.Log.Debug("Ignored session id error", LogSource.RequestResponse, null, true);
                        return Response.CreateErrorResponse(acc, "no response", cmd);
                    }

                    acc.login(true);
                }

                var resp2 = SendCommand(acc, cmd);

                if (resp2.ErrorType is ResponseType.ERR_LOGIN_COUNT_TOO_LOW)
                {
                    // Goes back through Send, so the full handling, including this method, runs
                    // again.
                    return Send(acc, cmd);
                }

                return resp2;
            }
            default:
                return resp;
        }
    }

    /// <summary>
    /// Returns true only for non-login commands, once the server date has moved past the date of
    /// LastLogin and the local time of day has passed a random offset. waitMs is at least 500000,
    /// and the offset is drawn from 40000 up to 400000 plus waitMs milliseconds. For example, with
    /// a 500000 setting the cutoff falls between about 40 seconds and 15 minutes after local
    /// midnight.
    /// </summary>
    private bool RequiresNewLogin(Account acc, ICommand cmd)
    {
        var lastDay = LastLogin.Date;
        var curDay = CurrentTime.Date;
        var hasNewDay = LastLogin != default(DateTime) && lastDay < curDay;
        var waitMs = Math.Max(500000, GlobalSettings.Settings.LoginWaitTime);
        var randomOffsetMs =  Random.Shared.Next(40000, 400000 + waitMs);

        var isLogin = cmd is LoginCommand or SFAccountCharLoginCommand;

        if (hasNewDay && !isLogin)
        {
            // Compares the local clock, not CurrentTime, with the offset.
            return DateTime.Now.TimeOfDay > TimeSpan.FromMilliseconds(randomOffsetMs);
        }

        return false;
    }

    /// <summary>
    /// Returns a synthetic error for blocked commands and otherwise loops. Each pass sleeps a
    /// random delay, requires a logged-in account, and sends under the Sender lock. Network errors,
    /// empty replies and server-down replies lead to a 30-second wait and another pass. Any other
    /// parsed reply updates the failure stats and is returned.
    /// </summary>
    private Response SendCommand(Account acc, ICommand cmd)
    {
        var cmdStr = cmd.CommandString();

        if (cmd is LoginCommand or SFAccountCharLoginCommand)
        {
            // Login commands clear all failure counts, which lifts any command block.
            acc.FailedCommands.Clear();
        }

        if (IsCommandBlocked(acc, cmdStr))
            return Response.CreateErrorResponse(acc, "Command has been disabled", cmd);

        while (true)
        {
            string str;

            try
            {
                if (cmd is not GuildPollCommand)
                    SleepRandom(GlobalSettings.Settings.MinWaitTime, GlobalSettings.Settings.MaxWaitTime);

                // Checked inside the loop, so an account that logs out during a wait throws
                // NotLoggedInException instead of retrying.
                if (!acc.IsLoggedIn)
                {
                    throw new NotLoggedInException();
                }

                // Serializes the requests to this server across accounts and threads.
                lock (Sender)
                {
                    // OfType<string> drops null entries from Parameters.
                    var parameters = Parameters?.OfType<string>().ToList() ?? [];

                    str = Sender.Send(acc, cmd, parameters).GetAwaiter().GetResult();
                }
            }
            catch (HttpRequestException ex) when (ex.InnerException is System.Net.Sockets.SocketException)
            {
                // Socket-level failures get a different hint in the log; both catches keep
                // retrying with no limit.
                WarnAndWait(ex.Message, "Antivirus blocking");
                continue;
            }
            catch (Exception ex) when (ex is WebException or HttpRequestException)
            {
                WarnAndWait(ex.Message);
                continue;
            }

            if (string.IsNullOrEmpty(str))
            {
                // An empty reply falls through to the next pass of the loop after the wait.
                WarnAndWait("The response of the game server was empty.");
            }
            else
            {
                Response resp;

                try
                {
                    var values = Response.DecodeRawResponse(str, acc);

                    // Try to calculate time difference between the server and the client
                    if (values.TryGetValue("timestamp", out var oldTimeStamp)
                        && long.TryParse(oldTimeStamp, out var timestamp))
                    {
                        var now = RoundUpToSeconds(DateTime.Now);
                        var serverTime = TimeReturnUnix2DateUtc(timestamp);
                        // Example: a local time rounded up to 12:00:05 and a server timestamp of
                        // 10:00:05 give a TimeDiff of 2 hours.
                        this.TimeDiff = now - serverTime;
                    }

                    resp = new(acc, values, cmd);
                }
                catch (Exception)
                {
                    var m = "Could not parse response [DONT POST PUBLICLY!]:\r\n" + str.Truncated(100);
                    acc.Log.Debug(m);
                    // Rethrown to the caller after a truncated copy of the raw reply is logged.
                    throw;
                }

                if (resp.ErrorType is ResponseType.ERR_SERVER_DOWN)
                {
                    WarnAndWait("The game server reported itself as offline");
                }
                else
                {
                    UpdateFailureStats(acc, resp, cmdStr, cmd);
                    return resp;
                }
            }
        }

        // Logs the cause, blocks the calling thread for 30 seconds and then logs the retry.
        void WarnAndWait(string errorMessage, string possibleCause = "Server disruption")
        {
            var str = $"Failed to communicate with the game server. ({possibleCause}?)\r\n"
                      + $"Details: {errorMessage}\r\n"
                      + "I'll wait 30 seconds and try again...";

            acc.Log.Warn(str, LogSource.Core);
            Thread.Sleep(TimeSpan.FromSeconds(30));
            acc.Log.Warn(Resources.TryingAgain, LogSource.Core);
        }
    }

    /// <summary>
    /// Only cautious accounts are blocked. A command with 10 or more counted failures is blocked,
    /// except for a 1-in-1000 chance per call that lets it through as a probe.
    /// </summary>
    private static bool IsCommandBlocked(Account acc, string cmdStr)
    {
        if (!acc.Settings.Cautious) return false;

        if (acc.FailedCommands.TryGetValue(cmdStr, out var fails) && fails >= 10)
        {
            if (Random.Shared.Next(0, 1000) != 0) return true;

                acc.Log.Info(
                    "The command " + cmdStr + " has been temporarily enabled again to see if it works now",
                    LogSource.RequestResponse);

            return false;
        }

        return false;
    }

    /// <summary>
    /// Non-cautious accounts and successful replies reset the count to 0. Uncounted errors also
    /// reset it: session or crypto errors, "cannot do this right now", login and poll commands, and
    /// replies during the restart window. Counted errors increment the count, and the 10th one logs
    /// the disable message, which matches the threshold in IsCommandBlocked.
    /// </summary>
    private static void UpdateFailureStats(Account acc, Response response, string cmdStr, ICommand cmd)
    {
        if (!acc.Settings.Cautious || !response.IsError)
        {
            acc.FailedCommands[cmdStr] = 0;
            return;
        }

        // Do not count these as invalid commands
        var isFail =
            response.ErrorString
                is "sessionid invalid"
                or "cryptoid not found"
                or "cannot do this right now"
            ||
            cmd
                is LoginCommand or SFAccountCharLoginCommand
                or PollCommand or GuildPollCommand
            ||
            isRestart();

        if (!isFail)
        {
            var fails = acc.FailedCommands.GetValueOrDefault(cmdStr, 0);

            // A value of 9 means this error is the 10th.
            if (fails == 9)
            {
                var str = "The command: " + cmdStr + " has been disabled, since it only produces errors.\r\n"
                          + "Any further requests with this command will not be sent to the server.\r\n"
                          + "You can Logout & Login again to reset this restriction.";

                acc.Log.Error(str);
            }

            acc.FailedCommands[cmdStr] = fails + 1;
        }
        else
        {
            acc.FailedCommands[cmdStr] = 0;
        }

        // Restart window in server time: before 00:15 or after 23:50.
        bool isRestart()
        {
            var time = acc.Server.CurrentTime.TimeOfDay;
            return time < new TimeSpan(0, 15, 0) || time > new TimeSpan(23, 50, 0);
        }
    }

    /// <summary>
    /// Called before every login and on session errors in HandleBasicServerErrors.
    /// </summary>
    private static void ResetSession(Account acc)
    {
        acc.Settings.tempCryptoID = "0-00000000000000";
        acc.Settings.LoginCount = 1;
        // SessionID has to be set to empty!
        acc.SessionID = "00000000000000000000000000000000";
    }

    #endregion
}
