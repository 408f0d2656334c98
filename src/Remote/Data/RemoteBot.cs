/*
 * Exposes the current bot to remote callers. Reading it lists the accounts the request may see,
 * keyed by their Settings.Block. PUT adds an account and is limited to admins, and DELETE removes
 * accessible accounts. The operations log in, log out, start, stop or pause accounts. The
 * dictionary and every account operation draw on RequestInformation.AccessibleAccounts, so they
 * reach only the accounts of the current request. RemoteBuyAttributesResult carries the outcome of
 * an attribute purchase back to the caller.
 */
using TorleLix.Common;
using System.ServiceModel;

namespace TorleLix.Remote.Data;

[RemoteAccess(HttpMethod.OPTIONS | HttpMethod.GET | HttpMethod.POST | HttpMethod.PUT | HttpMethod.DELETE)]
public class RemoteBot : RemoteBaseClass
{
    #region Konstruktoren und weitere "Infrastruktur" 

    public Bot Data => Bot.CurrentBot;

    /// <summary>
    /// The constructor assigns the real factory. The dictionary is built on the first read of
    /// Accounts, from the accounts that are accessible at that moment, and then kept for the life
    /// of this instance.
    /// </summary>
    private readonly Lazy<Dictionary<string, RemoteAccount>> _accounts = new();

    public RemoteBot() : base(nameof(RemoteBot))
    {
        // If two accessible accounts share the same Settings.Block, ToDictionary throws on the
        // first read of Accounts.
        _accounts = new Lazy<Dictionary<string, RemoteAccount>>(() => RequestInformation.AccessibleAccounts
            .Select(a => new KeyValuePair<string, RemoteAccount>(a.Settings.Block, new RemoteAccount(a)))
            .ToDictionary(p => p.Key, p => p.Value));
    }
    #endregion

    #region Attributes
    [DataMember]
    [Comment("all accounts")]
    public Dictionary<string, RemoteAccount> Accounts => _accounts.Value;

    #endregion

    /// <summary>
    /// The conversion yields Bot.CurrentBot, so a RemoteBot can be passed wherever a Bot is
    /// expected.
    /// </summary>
    public static implicit operator Bot(RemoteBot d) => d.Data;

    [Comment("allows adding a new account")]
    protected override object? HttpPutInternal(string json, string propertyName)
    {
        // Nur mit Adminrechten möglich - fürs erste
        if (!RequestInformation.AdminLogin)
        {
            // A non-admin PUT throws rather than returning a refusal, so the caller sees an
            // exception.
            throw new UnauthorizedAccessException($"{nameof(RemoteBot)}.{nameof(HttpPutInternal)} for adding new accounts requires admin rights");
        }
        // Only the property name Accounts is accepted. The JSON is deserialized as a
        // RemoteAccount, and only the first tuple element returned by addAccount goes back to the
        // caller.
        return propertyName switch
        {
            nameof(Accounts) => Data.addAccount(Deserialize<RemoteAccount>(json)).Item1,
            _ => throw new UnauthorizedAccessException($"{nameof(RemoteBot)}.{nameof(HttpPutInternal)} is allowed only for Accounts")
        };
    }
    [Comment("allows deletion of accounts")]
    protected override bool HttpDeleteInternal(string propertyName, string? propertyIndex)
    {
        // Implicit bereits beim Setzen/Lesen geprüft 
        foreach (var account in RequestInformation.AccessibleAccounts.Where(a => propertyIndex == null || a.Settings.Block == propertyIndex))
        {
            Data.deleteAccount(account);
        }
        return true;
    }
    #region Operationen auf ganzen Accounts / dem Bot

    [OperationContract]
    public void LoginAllAccounts()
    {
        foreach (var acc in RequestInformation.AccessibleAccounts)
        {
            if (!acc.IsLoggedIn)
            {
                // Each login runs on its own thread, so the loop does not wait for slow logins. If
                // NewThread returns null, the ?. skips that login without any notice.
                ThreadManager.NewThread(() => acc.login(),"Login for Account: "+ acc.Identifier)?.Start();
            }
        }
    }

    [OperationContract]
    public void LogoutAllAccounts()
    {
        foreach (var acc in RequestInformation.AccessibleAccounts)
        {
            if (acc.IsLoggedIn)
            {
                // Logouts run one after another on the calling thread.
                acc.logout();
            }
        }
    }

    [OperationContract]
    public void StartAllAccounts()
    {

        foreach (var acc in RequestInformation.AccessibleAccounts)
        {
            if (!acc.IsStarted)
            {
                // This sleep runs on the calling thread before each needed start. With three
                // unstarted accounts, the call therefore blocks for three times LoginWaitTime
                // before it returns.
                Thread.Sleep(GlobalSettings.Settings.LoginWaitTime);
                ThreadManager.NewThread(cancellationToken =>
                {
                    acc.start(cancellationToken);
                    // The thread stays alive and polls once a second until the account reports
                    // loaded or the thread's token is cancelled.
                    while (!acc.IsLoaded && !cancellationToken.IsCancellationRequested)
                    {
                        Thread.Sleep(1000);
                    }
                }, "Start for Account: " + acc.Identifier)!.Start();
            }
        }
    }

    [OperationContract]
    public void StopAllAccounts()
    {
        foreach (var acc in RequestInformation.AccessibleAccounts)
        {
            if (acc.IsStarted)
            {
                acc.stop();
            }
        }
    }

    [OperationContract]
    [Comment("pauses every account's work for the given number of minutes")]
    public RemoteActionResult PauseAllAccounts(int minutes)
    {
        // Zero or negative minutes are refused before the loop, so no account is left paused while
        // others are not.
        if (minutes < 1)
        {
            return RemoteActionResult.Refused("The pause must be at least 1 minute");
        }
        foreach (var acc in RequestInformation.AccessibleAccounts)
        {
            acc.Pause(minutes);
        }
        return RemoteActionResult.Done();
    }

    #endregion

}

/// <summary>
/// Result of an attribute purchase, built from a SkillTrainingResult, or as a Busy marker when a
/// purchase is already running. MoreAffordable is not set by either constructor, so it stays false
/// unless assigned.
/// </summary>
public class RemoteBuyAttributesResult : RemoteBaseClass
{
    [DataMember]
    [Comment("how many points were bought per attribute (0 if none)")]
    public Dictionary<Skilltype, int> BoughtPerStat { get; set; } = new();

    [DataMember]
    [Comment("the account's SkillType. SIMULATION only buys the main attribute and Endurance, so TotalBought can be 0 while others are affordable")]
    public string SkillType { get; set; } = "";

    public RemoteBuyAttributesResult() : base(nameof(RemoteBuyAttributesResult)) { }
    public RemoteBuyAttributesResult(SkillTrainingResult bought, string skillType) : base(nameof(RemoteBuyAttributesResult))
    {
        // The entries are copied into a new dictionary, so later changes to the training result do
        // not show up here.
        BoughtPerStat = bought.Bought.ToDictionary(kv => kv.Key, kv => kv.Value);
        TotalBought = bought.Total;
        GoldSpent = bought.GoldSpent;
        SkillType = skillType;
    }

    [DataMember] public int TotalBought { get; set; }
    [DataMember] public double GoldSpent { get; set; }
    [DataMember]
    [Comment("the batch limit was reached, ask again to buy more")]
    public bool MoreAffordable { get; set; }

    [DataMember]
    [Comment("nothing was bought, the bot is buying attributes right now")]
    public bool IsBusy { get; set; }

    /// <summary>
    /// Every Skilltype is given a 0, so callers always find each key. TotalBought and GoldSpent
    /// stay at 0.
    /// </summary>
    public static RemoteBuyAttributesResult Busy(string skillType) => new()
    {
        BoughtPerStat = Enum.GetValues<Skilltype>().ToDictionary(skill => skill, _ => 0),
        SkillType = skillType,
        IsBusy = true,
    };
}
