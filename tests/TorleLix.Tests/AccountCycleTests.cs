using TorleLix.Common;
using Resources = TorleLix.Properties.Resources;
using TorleLix.SSO;
using TorleLix.Stubs;

namespace TorleLix.Tests;

/// <summary>
/// Accounts from Acc.ini, SSO login, running an account and the rules on session
/// errors and bad credentials.
/// </summary>
public class AccountCycleTests
{
    private static void WriteBlock(string block, params (string Key, string Value)[] keys)
    {
        Harness.EnsureStarted();
        foreach (var (key, value) in keys)
            IniFile.Instance.SetKeyValue(block, key, value);
    }

    private static void WriteSsoBlock(string id, string user, string password)
        => WriteBlock("SSO:" + id.ToUpperInvariant(),
            ("CREDENTIALS", new SfAccountCredentials(user, password).ToJson()), ("IDENTIFIER", id));

    /// <summary>
    /// An SSO user of the stand-in owning one character, and the ini blocks of an SSO account
    /// (logging in with <paramref name="iniPassword"/>) and of a character that logs in through it.
    /// </summary>
    private static Account LoadSsoCharacter(string id, string character, string ssoPassword, string iniPassword)
    {
        Harness.EnsureStarted();
        Harness.StandIn.Hosts.HashConst = GlobalSettings.Settings.HashConst;
        Harness.StandIn.Hosts.SsoUsers[id + "@example.com"] = new SsoUser(ssoPassword).With(character, 1);
        Harness.StandIn.Game.AddCharacter(character);
        WriteSsoBlock(id, id + "@example.com", iniPassword);
        var block = "T1_" + character[2..].ToUpperInvariant();
        WriteBlock(block, ("URL", Harness.GameHost), ("USER", character), ("LOGIN.SSO", "1"), ("LOGIN.SSO.ACCOUNT", id));
        Bot.CurrentBot.load();
        return Bot.CurrentBot.findAccount(block)!;
    }

    private static bool WaitFor(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            Thread.Sleep(100);
        }
        return true;
    }

    private static ReceivedCommand[] ReceivedFor(string character)
    {
        return Harness.StandIn.Game.Received.Where(c => string.Equals(c.Character, character, StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    [Fact]
    public void Load_adds_the_character_and_sso_sections_of_the_ini()
    {
        WriteBlock("T1_LOADHERO", ("URL", Harness.GameHost), ("USER", "t1loadhero"), ("PASSWORD", "pw"), ("AUTOLOGIN", "0"));
        WriteSsoBlock("t1load", "t1load@example.com", "pw");

        Assert.True(Bot.CurrentBot.load());
        Bot.CurrentBot.load(); // an ini reload loads the same sections again

        var acc = Bot.CurrentBot.findAccount("T1_LOADHERO");
        Assert.NotNull(acc);
        Assert.Equal(Harness.GameHost, acc.Server.Url);
        Assert.Equal("t1loadhero", acc.Name);
        Assert.False(acc.IsStarted);
        Assert.Single(Bot.CurrentBot.ThreadSafeAccounts, a => a.Settings.Block == "T1_LOADHERO");
        var sso = Assert.Single(Bot.CurrentBot.SfAccounts, a => a.Settings.AccountId == "t1load");
        Assert.Equal("t1load@example.com", sso.Credentials.Username);
    }

    // A section without an address is no account; a section gone from the ini takes its account away.
    [Fact]
    public void Load_skips_sections_without_address_and_drops_accounts_whose_section_is_gone()
    {
        WriteBlock("T1_NOURL", ("USER", "t1nourl"), ("PASSWORD", "pw"));
        WriteBlock("T1_GONEHERO", ("URL", Harness.GameHost), ("USER", "t1gonehero"), ("PASSWORD", "pw"));
        Bot.CurrentBot.load();
        var gone = Bot.CurrentBot.findAccount("T1_GONEHERO");
        Assert.NotNull(gone);
        Assert.True(gone.login().success);

        IniFile.Instance.RemoveSection("T1_GONEHERO");
        Bot.CurrentBot.load();

        Assert.Null(Bot.CurrentBot.findAccount("T1_NOURL"));
        Assert.Null(Bot.CurrentBot.findAccount("T1_GONEHERO"));
        Assert.False(gone.IsLoggedIn);
    }

    // An account with AUTOLOGIN is started when it is loaded.
    [Fact]
    public void Load_starts_an_autologin_account()
    {
        WriteBlock("T1_AUTOHERO", ("URL", Harness.GameHost), ("USER", "t1autohero"), ("PASSWORD", "pw"), ("AUTOLOGIN", "1"));

        Bot.CurrentBot.load();

        var acc = Bot.CurrentBot.findAccount("T1_AUTOHERO");
        Assert.NotNull(acc);
        Assert.True(WaitFor(() => acc.IsLoaded), "the autologin account was not started");
        Assert.True(acc.IsStarted);
        Assert.True(acc.IsLoggedIn);
        acc.stop();
        acc.logout();
    }

    [Fact]
    public void Sso_account_logs_its_character_in_through_the_sso_server()
    {
        var acc = LoadSsoCharacter("t1sso", "T1SsoHero", "ssopw", "ssopw");

        var (ok, _) = acc.login();

        Assert.True(ok);
        Assert.True(acc.IsLoggedIn);
        Assert.Equal(Harness.StandIn.Game.Characters["T1SsoHero"].SessionId, acc.SessionID);
        Assert.Contains(ReceivedFor("T1SsoHero"), c => c.Name == GameServer.Name<SFAccountCharLoginCommand>());
        Assert.Contains(Harness.StandIn.Requests, r => r.StartsWith("POST /json/login"));

        // A relogin uses the character list the SSO server gave, without a new SSO login.
        int SsoLogins() { lock (Harness.StandIn.Requests) return Harness.StandIn.Requests.Count(r => r.StartsWith("POST /json/login")); }
        var ssoLogins = SsoLogins();
        Assert.True(acc.login(true).success);
        Assert.Equal(ssoLogins, SsoLogins());
        Assert.Equal(Harness.StandIn.Game.Characters["T1SsoHero"].SessionId, acc.SessionID);
        acc.logout();
    }

    // When the SSO server no longer takes the cached token, the relogin logs in at the SSO server again.
    [Fact]
    public void Sso_relogin_with_an_expired_token_logs_in_at_the_sso_server_again()
    {
        var acc = LoadSsoCharacter("t1ssoexp", "T1SsoExp", "pw", "pw");
        Assert.True(acc.login().success);
        lock (Harness.StandIn.Hosts.SsoTokens)
            foreach (var token in Harness.StandIn.Hosts.SsoTokens.Where(t => t.Value == "t1ssoexp@example.com").Select(t => t.Key).ToList())
                Harness.StandIn.Hosts.SsoTokens.Remove(token);

        Assert.True(acc.login(true).success);

        lock (Harness.StandIn.Hosts.SsoTokens)
            Assert.Contains(Harness.StandIn.Hosts.SsoTokens, t => t.Value == "t1ssoexp@example.com");
        Assert.Equal(Harness.StandIn.Game.Characters["T1SsoExp"].SessionId, acc.SessionID);
        acc.logout();
    }

    // A failed SSO login is an SSO link error, not a silent failure.
    [Fact]
    public void Sso_login_with_wrong_sso_password_raises_the_link_error()
    {
        var acc = LoadSsoCharacter("t1ssobad", "T1SsoBad", "right", "wrong");
        Account? linkError = null;
        EventHandler<GenericEventArgs<Account>> handler = (_, e) => linkError ??= e.Value == acc ? acc : null;
        Bot.CurrentBot.OnSfAccountLinkError += handler;
        try
        {
            Assert.Throws<TorleLix.Exceptions.SsoException>(() => acc.login());
        }
        finally
        {
            Bot.CurrentBot.OnSfAccountLinkError -= handler;
        }

        Assert.Same(acc, linkError);
        Assert.False(acc.IsLoggedIn);
        Assert.DoesNotContain(ReceivedFor("T1SsoBad"), c => c.Name == GameServer.Name<SFAccountCharLoginCommand>());
    }

    [Fact]
    public void Started_account_loads_its_data_runs_the_taskers_and_stops()
    {
        // The count of dismantled items is kept in the database from run to run: a new name each run.
        var user = $"t1cycle{Guid.NewGuid():N}"[..20];
        Harness.EnsureStarted();
        var hero = Harness.StandIn.Game.AddCharacter(user, "pass");
        hero.ToiletLevel = 0;
        var key = GameItems.Empty();
        key[Item.RecType] = (long)ItemType.ToiletKey;
        hero.AddToBag(key);
        var acc = Harness.LoginNewAccount(user);
        acc.Settings["BLACKSMITH.DISMANTLE"] = "1";
        acc.Settings["BLACKSMITH.DISMANTLE.NON_FULL"] = "1";
        acc.Settings["BLACKSMITH.DISMANTLE.MAX_VALUE_ITEMS"] = "5";
        var before = ReceivedFor(user).Length;

        acc.start();

        Assert.True(acc.IsStarted);
        Assert.True(WaitFor(() => acc.IsLoaded), "the account never loaded");
        Assert.True(WaitFor(() => ReceivedFor(user).Skip(before).Any(c => c.Name == GameServer.Name<StartQuestCommand>())),
            "the adventure tasker sent no quest");
        // The round uses the toilet key from the bag and dismantles the useless item of a bag that is not full.
        Assert.True(WaitFor(() => ReceivedFor(user).Any(c => c.Name == GameServer.Name<BlacksmithCommand>())), "nothing was dismantled");
        Assert.Contains(ReceivedFor(user), c => c.Name == new OpenToiletCommand().CommandName());
        acc.stop();
        Assert.True(WaitFor(() => !acc.IsStarted, 10));
        var sent = ReceivedFor(user).Length;
        Thread.Sleep(1500);
        Assert.Equal(sent, ReceivedFor(user).Length);
        Assert.True(acc.IsLoggedIn);
        acc.logout();
    }

    // cancelCurrentAction stops the running quest at the server; Pause keeps the cycle idle.
    [Fact]
    public void Cancel_stops_the_running_quest_and_pause_keeps_the_cycle_idle()
    {
        var acc = Harness.LoginNewAccount("t1cancel");
        var hero = Harness.StandIn.Game.Characters["t1cancel"];
        acc.start();
        Assert.True(WaitFor(() => hero.Action == ActionType.Quest), "no quest was started");
        acc.Pause(10);
        Thread.Sleep(1000);
        acc.update();
        Assert.Equal(ActionType.Quest, acc.CurrentAction);

        acc.cancelCurrentAction();

        Assert.Equal(ActionType.None, hero.Action);
        Assert.Contains(ReceivedFor("t1cancel"), c => c.Name == GameServer.Name<StopQuestCommand>());
        var sent = ReceivedFor("t1cancel").Length;
        Thread.Sleep(1500);
        Assert.Equal(sent, ReceivedFor("t1cancel").Length);
        acc.stop();
        acc.logout();
    }

    // A session the server no longer knows gets a relogin and the command is sent again.
    [Fact]
    public void Stale_session_is_renewed_by_a_relogin_and_the_command_resent()
    {
        var acc = Harness.LoginNewAccount("t1relog");
        var hero = Harness.StandIn.Game.Characters["t1relog"];
        hero.SessionId = Guid.NewGuid().ToString("N"); // the server dropped the account's session

        var resp = acc.Send(new PollCommand());

        Assert.False(resp.IsError);
        Assert.True(acc.IsLoggedIn);
        Assert.Equal(hero.SessionId, acc.SessionID);
        var received = ReceivedFor("t1relog");
        Assert.Equal(2, received.Count(c => c.Name == GameServer.Name<LoginCommand>()));
        acc.logout();
    }

    // Wrong credentials fail the login with the credentials warning.
    [Fact]
    public void Wrong_password_fails_the_login_with_the_credentials_warning()
    {
        Harness.EnsureStarted();
        Harness.StandIn.Game.AddCharacter("t1badpw", "right");
        var acc = new Account(new Settings("T1_BADPW") { Address = Harness.GameHost, User = "t1badpw", Password = "wrong" }, false);
        Bot.CurrentBot.addAccount(acc);

        var (ok, _) = acc.login();

        Assert.False(ok);
        Assert.False(acc.IsLoggedIn);
        Assert.Contains(acc.Log.GetEntries(), e => e.Weight == LogWeight.Warn && e.Entry == Resources.LoginFailedCredentials);
    }
}
