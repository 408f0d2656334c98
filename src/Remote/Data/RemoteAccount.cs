using System.ServiceModel;
using TorleLix.Common;

namespace TorleLix.Remote.Data;

/// <summary>
/// One account, keyed by its Block in RemoteBot.Accounts. A PUT body carries Block, Address, User,
/// Password and Autologin; the conversion to Account writes them into a new ini block.
/// </summary>
public class RemoteAccount : RemoteBaseClass
{
    /// <summary>
    /// Null for an instance read from a PUT body.
    /// </summary>
    private readonly Account? _account;

    public RemoteAccount() : base(nameof(RemoteAccount)) { }

    public RemoteAccount(Account account) : base(nameof(RemoteAccount))
    {
        _account = account;
        Block = account.Settings.Block;
        Address = account.Settings.Address;
        User = account.Settings.User;
        Autologin = account.Settings.Autologin;
        Level = account.Level;
        IsLoggedIn = account.IsLoggedIn;
        IsStarted = account.IsStarted;
    }

    [Comment("the account's ini block, its key in accounts")]
    [DataMember(true)] public string Block { get; set; } = "";
    [Comment("the game server's address")]
    [DataMember(true)] public string Address { get; set; } = "";
    [DataMember(true)] public string User { get; set; } = "";
    [Comment("only sent to add an account, never returned")]
    [DataMember(false)] public string? Password { get; set; }
    [DataMember(false)] public bool Autologin { get; set; }
    [DataMember(true)] public int Level { get; set; }
    [DataMember(true)] public bool IsLoggedIn { get; set; }
    [DataMember(true)] public bool IsStarted { get; set; }

    [DataMember(false)]
    public RemoteInventory? Inventory => _account is null ? null : new RemoteInventory(_account.Bag, _account);

    [Comment("missing if the account is in no guild")]
    [DataMember(false)]
    public RemoteGuildInfo? Guild => _account?.Guild is { } guild ? new RemoteGuildInfo(guild, _account) : null;

    [DataMember(false)]
    public RemoteDiceGame? DiceGame => _account is null ? null : new RemoteDiceGame(_account.DiceGame);

    /// <summary>
    /// A walked instance gives its own account; one read from a PUT body builds a new account from
    /// its values, in an upper-case block as the ini file names them.
    /// </summary>
    public static implicit operator Account(RemoteAccount remote) => remote._account ?? new Account(
        new Settings(remote.Block.ToUpper()) { Address = remote.Address, User = remote.User, Password = remote.Password ?? "", Autologin = remote.Autologin },
        false);

    [OperationContract]
    [Comment("starts the account's cycle")]
    public void Start() => _account?.start();

    [OperationContract]
    [Comment("fights the next monster of a dungeon, a portal or a pet dungeon, where the fight simulator picks the pet")]
    public RemoteActionResult EnterDungeon(RemoteDungeonEntryRequest request)
    {
        var type = request?.Dungeon ?? DungeonType.None;
        IDungeon? dungeon = _account?.PetCollection.Dungeons.GetValueOrDefault(type) ?? (IDungeon?)_account?.DungeonCollection[type];
        if (dungeon is null)
            return RemoteActionResult.Refused("Unknown dungeon");
        if (request?.Mushrooms != true && dungeon.NextFreeAttempt() > DateTime.Now)
            return RemoteActionResult.Refused($"The next free fight is at {dungeon.NextFreeAttempt():O}");
        dungeon.enterManual();
        return RemoteActionResult.Done();
    }

    [OperationContract]
    [Comment("the simulated odds against the next monster of each open dungeon; the tower's companions fight too")]
    public List<RemoteDungeonWinChance> DungeonWinChances() => _account is null ? [] : [.. _account.DungeonCollection.Dungeons.Values
        .Where(d => d.IsOpen && d.CurrentMonster is not null)
        .Select(d => RemoteDungeonWinChance.From(d, d.CurrentMonster!,
            new FightSimulator().SimulateDungeon(_account, d.CurrentMonster!, d.Type == DungeonType.Tower).WinRatio))];
}
