/*
 * Models a game guild and keeps one process-wide cache of guilds keyed by name and server.
 * GetOrInsertGuild fills the cache, and the fetch helpers look in it, send a guild command through
 * an account when the guild is missing, then look again. Server payloads arrive through
 * UpdateMember (comma-separated names that fix the member order), then UpdateGroupSave and
 * UpdateMemberPotions, which write into the existing Member entries by position. If Member is
 * still empty, those two write nothing. Chat history and whispers are merged into a lazily created
 * Messages list, with OnNewMessage raised once per added entry. Static helpers send guild actions
 * such as fights, raids, upgrades, invites and promotions through a given account.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using TorleLix.Properties;
using TorleLix.Utilities;

namespace TorleLix.Common;

public class Guild : BaseClass, INotifyPropertyChanged
{
    public long Id { get; set; }

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            // A null or empty name is ignored and the previous name stays. This also keeps the
            // name set by the constructor if a later update sends an empty value.
            if (!string.IsNullOrEmpty(value))
                _name = value;
        }
    }


    private int _rank;

    public int Rank
    {
        get => _rank;
        set
        {
            // The event fires only on a real change, and then twice: once with the name "Guild"
            // and once with "Rank". Listeners bound to either name are refreshed. KnightHall and
            // Honor follow the same pattern.
            if (_rank != value)
            {
                _rank = value;
                NotifyPropertyChanged(nameof(Guild));
                NotifyPropertyChanged(nameof(Rank));
            }
        }
    }

    private int _knightHall;

    public int KnightHall
    {
        get => _knightHall;
        set
        {
            if (_knightHall != value)
            {
                _knightHall = value;
                NotifyPropertyChanged(nameof(Guild));
                NotifyPropertyChanged(nameof(KnightHall));
            }
        }
    }

    private int _honor;

    public int Honor
    {
        get => _honor;
        set
        {
            if (_honor != value)
            {
                _honor = value;
                NotifyPropertyChanged(nameof(Guild));
                NotifyPropertyChanged(nameof(Honor));
            }
        }
    }

    /// <summary>
    /// Unlike Rank, KnightHall and Honor, these plain properties raise no PropertyChanged.
    /// </summary>
    public int Fortress { get; set; }

    public int Treasure { get; set; }


    public double FightPrice { get; set; }
    public string GuildInfo { get; set; } = "";

    public int Master { get; set; }
    public int GuildPetID { get; set; }
    public int GuildPetLevel { get; set; }

    public DateTime GuildPetHydraLastBattle { get; set; }
    public DateTime GuildPetHydraLastDefeat { get; set; }
    public long GuildPetHydraCurrentLife { get; set; }
    public long GuildPetHydraMaxLife { get; set; }
    /// <summary>
    /// Filled by UpdateGroupSave for the five skill types. The values are cast to int there before
    /// being stored as long.
    /// </summary>
    public EnumMap<Skilltype, long> GuildPetHydraSkills { get; } = [];

    /// <summary>
    /// Der Zeitpunkt, an dem buchstäblich "die Hölle los ist".
    /// Also der Zeitpunkt, ab dem der Fortress Angriff stattfindet
    /// </summary>
    public DateTime NextFight { get; set; }


    /// <summary>
    /// Die Gilde, die wir angreifen
    /// </summary>
    public Guild AttackedGuild =>
        GetOrFetchGuildByID(AttackedGuildID, Server, GetRandomAccount()
        );
    /// <summary>
    /// Id der Gilde, die wir angreifen
    /// </summary>
    public int AttackedGuildID { get; set; }


    /// <summary>
    /// Der Zeitpunkt, an dem wir angegriffen werden
    /// </summary>
    public DateTime NextDefense { get; set; }


    /// <summary>
    /// Die Gilde, die uns angreifen wird
    /// </summary>
    public Guild AttackingGuild =>
        GetOrFetchGuildByID(AttackingGuildID, Server,
            GetRandomAccount());
    /// <summary>
    /// Id der Gilde, die uns angreifen wird
    /// </summary>
    public int AttackingGuildID { get; set; }

    /// <summary>
    /// True when the attack target ID equals 1000000, the same ID that GetOrFetchGuildByID refuses
    /// to resolve.
    /// </summary>
    public bool IsRaid => AttackedGuildID == 1000000;

    /// <summary>
    /// Builds a new list on every access, keeping guilds that have at least one member which is an
    /// Account. The scan does not take the GlobalGuilds lock that the lookup methods use.
    /// </summary>
    public static List<Guild> AccountGuilds =>
        GlobalGuilds.Values.Where(a => a.Member.Any(b => b is Account)).ToList();

    public string CoatCode { get; set; } = "";
    public int Gold { get; private set; }

    /// <summary>
    /// Replaced as a whole array by UpdateMember. UpdateGroupSave and UpdateMemberPotions then fill
    /// its entries slot by slot.
    /// </summary>
    public GuildPlayer[] Member = [];

    /// <summary>
    /// The key uses the tuple's default equality, so name lookups here compare the string exactly.
    /// Equals on Guild instead ignores case.
    /// </summary>
    private static readonly Dictionary<(string name, Server server), Guild> GlobalGuilds = [];

    /// <summary>
    /// Donated skill is capped at 500, then the raid bonus is added at 10 per raid, capped at 50
    /// raids. Since UpdateGroupSave sets NextRaid to FinishedRaids + 1, the term NextRaid - 1
    /// equals FinishedRaids. Example: member sum 620 and NextRaid 31 gives 500 + 30*10 = 800.
    /// </summary>
    public int TotalMasterGroupSkill => int.Min(500, Member.ToList().Sum(m => m.OwnMasterSkill)) + int.Min((int)NextRaid - 1, 50) * 10;


    public int TotalTreasureGroupSkill => int.Min(500, Member.ToList().Sum(m => m.OwnTreasureSkill)) + int.Min((int)NextRaid - 1, 50) * 10;
    public EnumMap<GuildBuildingType, (double cost, int maxAffordableIncreases)> GuildSkillPrice { get; set; }

    public GuildRaidType NextRaid { get; set; }

    public GuildPortal Portal { get; set; }
    public int FinishedRaids;

    public Server Server { get; private set; }

    public Guild(string name, Server server) : base("Guild")
    {
        // The constructor creates an initial portal, but UpdateGroupSave replaces it with a new
        // GuildPortal object on every call.
        Portal = new GuildPortal(this);
        NextRaid = GuildRaidType.None;
        Name = name;
        Server = server;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Each handler is invoked in one of three ways. If its target is an ISynchronizeInvoke that
    /// needs invoking, the call goes through that target. If the target is not an
    /// ISynchronizeInvoke at all (this includes static handlers with a null Target), the call is
    /// marshalled through BaseProgram.Instance.Invoker. Otherwise the handler is called directly on
    /// the current thread.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName = "")
    {
        if (PropertyChanged == null)
            return;
        PropertyChangedEventArgs args = new(propertyName);
        foreach (PropertyChangedEventHandler del in PropertyChanged.GetInvocationList().Cast<PropertyChangedEventHandler>())
            if (del.Target is ISynchronizeInvoke syncTarget && syncTarget.InvokeRequired)
                syncTarget.Invoke(del, [this, args]);
            else if (del.Target is not ISynchronizeInvoke)
                BaseProgram.Instance.Invoker.Invoke(new Action(() => del.Invoke(this, args)));
            else
                del.Invoke(this, args);
    }

    public override string ToString()
    {
        return Name + " (" + Server.Url + ")";
    }

    /// <summary>
    /// Two guilds are equal when name and server URL match ignoring case. GetHashCode uses the same
    /// case-insensitive comparers so equal guilds hash alike.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is Guild guild && string.Equals(Name, guild.Name, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(Server?.Url, guild.Server?.Url, StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
    {
        HashCode hash = new();
        hash.Add(Name, StringComparer.OrdinalIgnoreCase);
        hash.Add(Server?.Url, StringComparer.OrdinalIgnoreCase);
        return hash.ToHashCode();
    }

    /// <summary>
    ///     Attempts to find a guild by its unique ID.
    /// </summary>
    /// <param name="guildId">The guild ID to look for.</param>
    /// <param name="server">The server it is on.</param>
    /// <returns>The <see cref="Guild"/> object representing the guild or null, if no guild was found.</returns>
    private static Guild? TryGetGuildByID(long guildId, Server server)
    {
        lock (GlobalGuilds)
        {
            // A linear scan over all cached guilds. The ID is not part of the dictionary key, and
            // a guild created by GetOrInsertGuild keeps Id 0 until UpdateGroupSave sets it.
            return GlobalGuilds.Values.FirstOrDefault(g => g.Id == guildId && g.Server == server);
        }
    }

    /// <summary>
    ///     Attempts to find a guild by its name.
    /// </summary>
    /// <param name="guildName">The name to look for.</param>
    /// <param name="server">The server it is on.</param>
    /// <returns>The <see cref="Guild"/> object representing the guild or null, if no guild was found.</returns>
    public static Guild? TryGetGuildByName(string guildName, Server server)
    {
        lock (GlobalGuilds)
        {
            GlobalGuilds.TryGetValue((guildName, server), out Guild? guild);
            return guild;
        }
    }

    /// <summary>
    ///     Attempts to find a guild by its unique ID. If no guild with this ID was found, we will fetch it from the server.
    /// </summary>
    /// <param name="guildId">The guild ID to look for.</param>
    /// <param name="server">The server it is/should be on.</param>
    /// <param name="acc">An account that could fetch the guild. If not set, a random account on this server is used.</param>
    /// <returns>The <see cref="Guild"/> object representing the guild or null, if no guild was found.</returns>
    public static Guild? GetOrFetchGuildByID(long guildId, Server server, Account? acc = null)
    {
        // Non-positive IDs and 1000000 (the value IsRaid tests) return null without any network
        // traffic.
        if (guildId <= 0 || guildId == 1000000)
            return null;
        Guild? result = TryGetGuildByID(guildId, server);

        if (result != null)
            return result;

        // With no account given, falls back to a random logged-in account of the server. With none
        // available, the method gives up and returns null.
        Account? account = acc ?? server.GetRandomAccount(true);
        if (account == null)
            return null;

        // The second lookup finds the guild only if handling this command put it into the cache
        // with this ID. Otherwise the result is null.
        server.Send(account, new GuildCommand(guildId));
        return TryGetGuildByID(guildId, server);
    }

    /// <summary>
    ///     Attempts to find a guild by its name. If no guild with this name was found, we will fetch it from the server.
    /// </summary>
    /// <param name="guildName">The name of the guild to look for.</param>
    /// <param name="acc">An account on the correct server.</param>
    /// <returns>The <see cref="Guild"/> object representing the guild or null, if no guild was found.</returns>
    public static Guild? GetOrFetchGuildByName(string guildName, Account acc)
    {
        return GetOrFetchGuildByName(guildName, acc.Server, acc);
    }

    /// <summary>
    ///     Attempts to find a guild by its name. If no guild with this name was found, we will fetch it from the server.
    /// </summary>
    /// <param name="guildName">The name of the guild to look for.</param>
    /// <param name="server">The server it is/should be on.</param>
    /// <param name="acc">An account that could fetch the guild. If not set, a random account on this server is used.</param>
    /// <returns>The <see cref="Guild"/> object representing the guild or null, if no guild was found.</returns>
    public static Guild? GetOrFetchGuildByName(string guildName, Server server, Account? acc = null)
    {
        // An empty name short-circuits to null. A name lookup is otherwise the same
        // cache-then-fetch sequence as the ID variant.
        if (guildName == "")
            return null;
        Guild? result = TryGetGuildByName(guildName, server);
        if (result != null)
            return result;

        Account? account = acc ?? server.GetRandomAccount(true);
        if (account == null)
            return null;

        server.Send(account, new GuildCommand(guildName));
        return TryGetGuildByName(guildName, server);
    }

    /// <summary>
    ///     Attempts to find a guild by its unique ID. If no guild with this ID was found, we will fetch it from the server.
    /// </summary>
    /// <param name="guildId">The guild ID to look for.</param>
    /// <param name="acc">An account that can poll the infos on the guild.</param>
    /// <returns>The <see cref="Guild"/> object representing the guild or null, if no guild was found.</returns>
    public static Guild? GetOrFetchGuildByID(long guildId, Account acc)
    {
        return GetOrFetchGuildByID(guildId, acc.Server, acc);
    }

    public static Guild GetOrInsertGuild(string guildname, Server server)
    {
        // Check and insert happen under one lock, so concurrent callers with the same name and
        // server always receive the same instance.
        lock (GlobalGuilds)
        {
            var key = (guildname, server);

            if (GlobalGuilds.TryGetValue(key, out Guild? guild))
                return guild;
            guild = new Guild(guildname, server);
            GlobalGuilds.Add(key, guild);
            return guild;
        }
    }

    public void UpdateGuild(Account? account = null)
    {
        // When no account is passed, a random member account or a server account is used. If none
        // exists, nothing is sent. Only the guild's own members poll it with GuildPollCommand; any
        // other account requests it by name.
        account ??= GetRandomAccount();
        if (account != null)
            if (account.Guild == this)
                account.Send(new GuildPollCommand());
            else
                account.Send(new GuildCommand(Name));
    }

    public void UpdateGildMember()
    {
        Account? account = GetRandomAccount();
        if (account == null)
            return;

        // Sends one CharacterCommand per member, one after another on the calling thread. A member
        // whose response carries no OtherPlayer keeps its old data.
        foreach (GuildPlayer member in Member)
        {
            OtherPlayer? up = account.Send(new CharacterCommand(member.Name)).OtherPlayer;
            if (up != null)
                member.UpdateWithOther(up);
        }
    }

    public void UpdateGroupSave(string owngroupsave)
    {
        // The payload is a flat number list with fixed offsets. Per-member data lives in blocks
        // starting at offsets such as 14, 64, 114 and so on, indexed by the member's slot i.
        long[] values = SFTools.MakeLongList(owngroupsave);
        Id = values[0];
        // values[6] and values[7] each pack two 16-bit fields: the upper half feeds the portal and
        // the lower half feeds Treasure and Master.
        Portal = new GuildPortal(this)
        {
            LifePercent = Extensions.Upper16Bits(values[06]),
            Progress = Extensions.Upper16Bits(values[07])
        };
        Fortress = Extensions.Lower16Bits(values[05]);
        Treasure = Extensions.Lower16Bits(values[06]);
        Master = Extensions.Lower16Bits(values[07]);
        // NextRaid is always one ahead of FinishedRaids, read from the same slot. Example: 30
        // finished raids gives NextRaid cast from 31.
        NextRaid = (GuildRaidType)values[08] + 1;
        FinishedRaids = (int)values[08];
        Honor = (int)values[13];
        try
        {
            GuildPlayer[] Member = this.Member;
            // Only slots that exist in both the payload count and the current Member array are
            // written. Example: values[3] = 12 with 10 known members writes 10 slots; an empty
            // Member array writes none.
            long maxPlayerPosition = long.Min(values[3], Member.LongLength);

            // The try covers only this member loop. The guild-wide fields read after it are still
            // written if a member slot fails to parse.
            for (int i = 0; i < maxPlayerPosition; i++)
            {
                GuildPlayer member = Member[i];
                member.PlayerID = (int)values[14 + i];
                member.Level = (int)values[64 + i];
                member.LastOnline = Server.GetLocalTime(values[114 + i]);
                member.OwnTreasureSkill = (int)values[214 + i];
                member.OwnMasterSkill = (int)values[264 + i];
                member.GuildRank = values[314 + i] switch
                {
                    1 => GuildRank.Founder,
                    2 => GuildRank.Officer,
                    3 => GuildRank.Member,
                    4 => GuildRank.Invited,
                    _ => GuildRank.None
                };
                member.LastGuildPortalFought = Server.GetLocalTime(values[164 + i]);
                member.GuildPetSkill = values[390 + i];

                // Only the last two decimal digits count. Example: 211 % 100 = 11 gives Both. Any
                // remainder other than 0, 1 or 10 also maps to Both.
                member.AttackStatus = (values[445 + i] % 100) switch
                {
                    0 => AttackState.None,
                    1 => AttackState.Defense,
                    10 => AttackState.Fight,
                    11 => AttackState.Both,
                    _ => AttackState.Both
                };
            }
        }
        catch (Exception e)
        {
            Log.GeneralLog.writeLog("Could not parse guild members from groupsave", LogWeight.Error, LogSource.Core, e);
        }

        AttackedGuildID = (int)values[364];
        NextFight = Server.GetLocalTime(values[365]);
        AttackingGuildID = (int)values[366];
        NextDefense = Server.GetLocalTime(values[367]);
        KnightHall = Extensions.Lower16Bits(values[370]);
        GuildPetID = (int)values[377];
        GuildPetLevel = (int)values[378];
        GuildPetHydraLastDefeat = Server.GetLocalTime(values[381]);
        GuildPetHydraLastBattle = Server.GetLocalTime(values[382]);
        GuildPetHydraCurrentLife = values[383];
        GuildPetHydraMaxLife = values[384];
        GuildPetHydraSkills[Skilltype.Strength] = (int)values[385];
        GuildPetHydraSkills[Skilltype.Dexterity] = (int)values[386];
        GuildPetHydraSkills[Skilltype.Intelligence] = (int)values[387];
        GuildPetHydraSkills[Skilltype.Endurance] = (int)values[388];
        GuildPetHydraSkills[Skilltype.Luck] = (int)values[389];
    }

    public void UpdateMember(string groupmember)
    {
        GuildPlayer[] known = Member.ToArray();
        // The new order and size come from the comma-separated names. Each name first gets a fresh
        // GuildPlayer.
        GuildPlayer[] list = groupmember.Split(",").Select(a => new GuildPlayer(Server) { Name = a }).ToArray();

        // Maps each fresh player to its position. ToDictionary throws if two names produce keys
        // the dictionary treats as equal.
        Dictionary<GuildPlayer, int> dict = list.Select((member, pos) => (member, pos)).ToDictionary();

        // An already known member found in the new list replaces the fresh object at that
        // position, so data gathered earlier survives. Example: names "A,B,C" with B known puts
        // the old B at index 1.
        foreach (GuildPlayer knownMember in known)
            if (dict.TryGetValue(knownMember, out int pos))
                list[pos] = knownMember;

        // Bot accounts are applied last, so an Account wins over a previously known plain
        // GuildPlayer at the same position.
        foreach (Account acc in Bot.CurrentBot.ThreadSafeAccounts)
            if (dict.TryGetValue(acc, out int pos))
                list[pos] = acc;

        Member = list;
    }

    public event EventHandler<GenericEventArgs<GuildMessage>>? OnNewMessage;

    public List<GuildMessage>? Messages { get; private set; }

    private void InitGuildMessages()
    {
        // The lock is on a string literal, so it is shared by every Guild instance and serialises
        // initialisation across all guilds. The null check inside makes the list be created only
        // once.
        lock ("CreateLocalGuildMessageStorage")
        {
            if (Messages != null)
                return;
            Messages = [];
            // With message storage disabled the list stays empty but non-null, so later chat
            // updates still collect messages in memory.
            if (!GlobalSettings.Settings.StoreGuildMessages)
                return;

            lock (Messages)
                Utilities.DatabaseManager.LoadGuildMessages(this)
                    .ForEach(m => Messages.Add(m));
        }
    }

    public event EventHandler? OnMessageClear;

    public Account? GetRandomAccount(bool loggedIn = false)
    {
        Account[] accs = Member.OfType<Account>().Where(p => !loggedIn || p.IsLoggedIn).ToArray();
        // The loggedIn filter applies only to member accounts. The server fallback always asks for
        // a logged-in account.
        return accs.Length != 0 ? accs[Random.Shared.Next(accs.Length)] : Server.GetRandomAccount(true);
    }

    public static void load()
    {
        // The file is only removed when present and is never read.
        bool exsist = File.Exists("guildlog.dat");
        if (!exsist)
            return;
        File.Delete("guildlog.dat");
    }

    /// <summary>
    ///     Gildennachrichten aller Gilden in der Datenbank speichern
    /// </summary>
    public static void save()
    {
        // Iterates a snapshot of the cached guilds, so guilds added during saving are not part of
        // this pass.
        foreach (Guild guild in GlobalGuilds.Values.ToArray())
            DatabaseManager.SaveGuildMessages(guild);
    }

    /// <summary>
    ///     Der Gilde neue Nachrichten hinzufügen
    /// </summary>
    /// <param name="chatwhisper">Kompletter Text einer Whisper Nachricht</param>
    /// <param name="account">Absender in der Gilde</param>
    public void UpdateWhispers(string chatwhisper, Account account)
    {
        // Each ';'-separated piece becomes one whisper message from the given account.
        IEnumerable<WhisperMessage> newChats = chatwhisper.Split(';')
            .Select(s => new WhisperMessage(s, this, account));

        // Unlike UpdateGuildChat, this does not create Messages, so whispers arriving before the
        // first chat history are dropped.
        if (Messages == null)
            return;

        lock (Messages)
        {
            // Contains relies on WhisperMessage equality to skip whispers already stored.
            // OnNewMessage fires only for newly added ones.
            foreach (WhisperMessage msg in newChats)
                if (!Messages.Contains(msg))
                {
                    Messages.Add(msg);
                    BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage> { Value = msg });
                }
        }
    }

    /// <summary>
    /// Returns the largest i for which the last i entries of a equal the first i entries of b, or 0
    /// when there is none. Example: a = [x,y,z], b = [y,z,w]: i = 3 fails, i = 2 matches y,z, so 2
    /// is returned and only w is new.
    /// </summary>
    private static int FindOverlap(List<GuildMessage> a, GuildMessage[] b)
    {
        for (int i = int.Min(a.Count, b.Length); i > 0; i--)
        {
            bool match = true;
            for (int j = 0; j < i; j++)
            {
                GuildMessage lhs = a[a.Count - i + j];
                GuildMessage rhs = b[j];
                if (lhs.Equals(rhs, false))
                    continue;

                match = false;
                break;
            }

            if (match)
                return i;
        }

        return 0;
    }

    /// <summary>
    ///     Der Gilde neue Nachrichten hinzufügen
    /// </summary>
    /// <param name="chathistory">Kompletter Gruppenkonversationtext aus chatHistory</param>
    public void UpdateGuildChat(string chathistory)
    {
        // Entries of four characters or fewer are discarded before parsing.
        GuildMessage[] newHistory = SFTools.MakeList(chathistory).Where(s => s.Length > 4)
            .Select(s => new GuildMessage(s, this)).ToArray();

        // Reversed so the array lines up with the end of Messages for the overlap comparison.
        Array.Reverse(newHistory);

        // Must run before the lock below, because it is what guarantees Messages is not null
        // there.
        InitGuildMessages();

        lock (Messages!)
        {
            // Starts after the overlap with already stored messages, so resending the same history
            // adds nothing and fires no events.
            for (int e = FindOverlap(Messages, newHistory); e < newHistory.Length; e++)
            {
                GuildMessage msg = newHistory[e];
                Messages.Add(msg);
                BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage> { Value = msg });
            }
        }
    }

    public static bool IsWhisperCommand(string message)
    {
        return message.StartsWith("/w ") || message.StartsWith('@');
    }

    public static bool TrySplitWhisper(string message,
        out string target, out string text)
    {
        target = "";
        text = "";
        if (!IsWhisperCommand(message))
            return false;

        // The prefix is either '@' (1 character) or "/w " (3 characters).
        string content = message.Substring(message.StartsWith('@') ? 1 : 3);
        int spaceLocation = content.IndexOf(' ');
        // Example: "@bob hi" gives content "bob hi", target "bob" and text "hi". "/w bob" has no
        // space, so both stay empty and the method returns false. A space at position 0 also
        // yields empty parts.
        target = spaceLocation > 0 ? content.Substring(0, spaceLocation) : "";
        text = spaceLocation > 0 ? content.Substring(spaceLocation + 1) : "";

        return target != "" && !string.IsNullOrWhiteSpace(text);
    }


    public Response? send(Account acc, string message)
    {
        // Nothing is sent while Messages is null, i.e. before any chat history has been merged.
        if (Messages == null)
            return null;
        if (IsWhisperCommand(message))
        {
            if (!TrySplitWhisper(message, out string userName, out string realMessage))
                return null;
            Player target = new(acc.Server) { Name = userName };
            return whisper(acc, realMessage, target); // Flüstern
        }

        // Any message starting with "/arenaxp" is answered locally with the account's arena XP. It
        // is added to Messages, not sent to the server, and null is returned.
        if (message.StartsWith("/arenaxp"))
        {
            GuildMessage msg = new(acc,
                string.Format(Resources.ChatArenaXP, acc.ArenaXP))
            {
                Date = DateTime.Now.ToShortDateString(),
                Author = "TORLELIX",
                Time = DateTime.Now.ToShortTimeString()
            };
            lock (Messages)
            {
                Messages.Add(msg);
            }

            BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage> { Value = msg });
            return null;
        }

        return acc.Send(new SendGuildMessageCommand(message));
    }

    public Response? whisper(Account acc, string message, Player target)
    {
        WhisperMessage newMessage = new(acc, target, message);
        // The null check on Messages happens before sending, so no whisper goes out while there is
        // no message list.
        if (Messages == null)
            return null;

        // The send happens inside the lock on Messages, so chat and whisper updates for this guild
        // wait until the server answers.
        lock (Messages)
        {
            SendWhisperMessageCommand cmd = new(message, target);
            Response response = acc.Send(cmd);

            // Failed whispers are returned without being recorded. Only successful ones appear in
            // Messages and raise OnNewMessage.
            if (response.IsError)
                return response;


            Messages.Add(newMessage);
            BaseProgram.InvokeEvent(OnNewMessage, this, new GenericEventArgs<GuildMessage> { Value = newMessage });
            return response;
        }
    }

    public static Response ChangeGuildInfo(Account acc, string description, string emblemcode)
    {
        return acc.Send(new SetGuildInfoCommand(description, emblemcode));
    }

    public bool ChangeGuildInfo(string description, string emblemcode)
    {
        // Only a member account with Founder rank can change the info. True means a command was
        // sent; the server's response itself is not checked.
        Account? p = Member.OfType<Account>().FirstOrDefault(p => p.GuildRank == GuildRank.Founder);
        if (p != null)
        {
            ChangeGuildInfo(p, description, emblemcode);
            return true;
        }

        return false;
    }

    public bool ChangeGuildInfo(string description)
    {
        // Keeps the current coat code and changes only the description.
        return ChangeGuildInfo(description, CoatCode);
    }

    public static StartFightResult StartRaid(Account acc)
    {
        return StartRaid(acc, out Response _);
    }

    public static StartFightResult StartRaid(Account acc, out Response response)
    {
        // The response stays null when the rank check fails, because then nothing is sent.
        response = null;
        if (acc.GuildRank != GuildRank.Founder && acc.GuildRank != GuildRank.Officer)
            return StartFightResult.ERR_NO_PERMISSION;
        response = acc.Send(new StartRaidCommand());

        // Several server error types are folded into one result each. Errors not listed here are
        // logged and reported as OtherError.
        if (response.ErrorType is ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK_OLD or ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK)
            return StartFightResult.ERR_GUILD_ALREADY_UNDER_ATTACK;
        if (response.ErrorType is ResponseType.ERR_GUILD_FIGHT_TOO_EXPENSIVE or ResponseType.ERR_TOO_EXPENSIVE_GOLD)
            return StartFightResult.ERR_GUILD_FIGHT_TOO_EXPENSIVE;
        if (response.ErrorType == ResponseType.ERR_GUILD_ATTACK_NOT_FOUND)
            return StartFightResult.ERR_GUILD_NOT_FOUND;
        if (response.ErrorType == ResponseType.ERR_GUILD_ATTACK_3000_POINTS)
            return StartFightResult.ERR_3000_POINTS;
        if (response.IsError)
        {
            acc.Log.Error(Resources.ErrGuildFight + ": " + response.ErrorString,
                LogSource.Guild);
            return StartFightResult.OtherError;
        }

        return StartFightResult.Ok;
    }

    public bool OfficerAvailable()
    {
        // Both availability checks use >= and so depend on the numeric order of GuildRank.
        return Member.OfType<Account>().Any(p => p.GuildRank >= GuildRank.Officer);
    }

    public bool FounderAvailable()
    {
        return Member.OfType<Account>().Any(p => p.GuildRank >= GuildRank.Founder);
    }

    /// <summary>
    /// Counts only members ranked above Invited. Average throws when no member qualifies.
    /// </summary>
    public int getLevelAverage() => (int)Member.Where(p => p.GuildRank > GuildRank.Invited).Average(p => p.Level);

    public static StartFightResult StartGuildFight(Guild target, Account acc)
    {
        return StartGuildFight(target, acc, out Response _);
    }

    public static StartFightResult StartGuildFight(Guild target, Account acc, out Response response)
    {
        StartFightResult LogAndReturnError(Account a, string errorTxt)
        {
            a.Log.writeLog(Resources.ErrGuildFight + ": " + errorTxt, LogWeight.Error,
                LogSource.Guild);
            return StartFightResult.OtherError;
        }

        response = null;
        if (acc.GuildRank != GuildRank.Founder && acc.GuildRank != GuildRank.Officer)
            return StartFightResult.ERR_NO_PERMISSION;
        response = acc.Send(new AttackGuildCommand(target));
        // Known error types map to specific results. Any other error falls through to the IsError
        // check below and is logged.
        if (response.ErrorType.HasValue)
            switch (response.ErrorType.Value)
            {
                case ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK or ResponseType.ERR_GUILD_ALREADY_UNDER_ATTACK_OLD:
                    return StartFightResult.ERR_GUILD_ALREADY_UNDER_ATTACK;
                case ResponseType.ERR_GUILD_FIGHT_TOO_EXPENSIVE or ResponseType.ERR_TOO_EXPENSIVE_GOLD:
                    return StartFightResult.ERR_GUILD_FIGHT_TOO_EXPENSIVE;
                case ResponseType.ERR_GUILD_ATTACK_NOT_FOUND:
                    return StartFightResult.ERR_GUILD_NOT_FOUND;
                case ResponseType.ERR_GUILD_ATTACK_3000_POINTS:
                    return StartFightResult.ERR_3000_POINTS;
            }

        return response.IsError ? LogAndReturnError(acc, response.ErrorString) : StartFightResult.Ok;
    }

    public static Response UpgradeTreasureOfGold(Account acc)
    {
        if (acc == null)
            return null;
        // The current skill level goes into the command. On success the local value is raised by
        // one instead of being reread from the server. UpgradeMaster and UpgradeGuildPet follow
        // the same pattern.
        int old = acc.OwnTreasureSkill;
        IncreaseGuildSkillCommand cmd = new(GuildBuildingType.Treasure, acc.OwnTreasureSkill);
        Response response = acc.Send(cmd);

        if (response.IsError)
            return response;

        acc.Log.writeLog(
            string.Format(Resources.gildenAktion, acc.Name, Resources.Goldschatz),
            LogWeight.Info, LogSource.Guild);
        acc.OwnTreasureSkill = old + 1;
        return response;
    }

    public static Response UpgradeMaster(Account acc)
    {
        if (acc == null)
            return null;
        int old = acc.OwnMasterSkill;
        IncreaseGuildSkillCommand cmd = new(GuildBuildingType.Instructor, acc.OwnMasterSkill);
        Response response = acc.Send(cmd);
        if (response.IsError)
            return response;

        acc.Log.writeLog(
            string.Format(Resources.gildenAktion, acc.Name, Resources.Lehrmeister),
            LogWeight.Info, LogSource.Guild);
        acc.OwnMasterSkill = old + 1;
        return response;
    }

    public static Response UpgradeGuildPet(Account acc)
    {
        if (acc == null)
            return null;
        long old = acc.GuildPetSkill;
        // The pet skill is stored as long but sent as int.
        IncreaseGuildSkillCommand cmd = new(GuildBuildingType.GuildPet, (int)acc.GuildPetSkill);
        Response response = acc.Send(cmd);

        if (response.IsError)
            return response;

        acc.Log.writeLog(
            string.Format(Resources.gildenAktion, acc.Name, Resources.upgradedGuildPet),
            LogWeight.Info, LogSource.Guild);
        acc.GuildPetSkill = old + 1;
        return response;
    }

    public static Response InviteGuild(Player player, Account acc)
    {
        return acc.Send(new InvitePlayerCommand(player));
    }

    public static Response Promote(GuildPlayer player, Account acc)
    {
        // Member is promoted to officer and officer to master. Any other rank returns null without
        // sending anything.
        return player.GuildRank switch
        {
            GuildRank.Member => acc.Send(new ToggleOfficerCommand(player, acc, true)),
            GuildRank.Officer => acc.Send(new SetMasterCommand(player)),
            _ => null
        };
    }

    public static Response Kick(GuildPlayer player, Account acc)
    {
        return acc.Send(new KickPlayerCommand(player));
    }

    public void SaveGuildDump(string filename)
    {
        // Runs on a separate thread, because refreshing members sends one request per member. If
        // ThreadManager returns no thread, nothing happens.
        Thread thread = ThreadManager.NewThread(() =>
        {
            // make sure we have the latest data
            UpdateGildMember();
            string data = CreateCSVDump();
            byte[] buffer = Encoding.UTF8.GetBytes(data);
            // if we want Excel to open our dump correctly, we have to give it a preamble
            // otherwhise, it will assume it is non-unicode text
            byte[] dataWithPreamble = Encoding.UTF8.GetPreamble().Concat(buffer).ToArray();
            File.WriteAllBytes(filename, dataWithPreamble);
            try
            {
                // Opening through the shell uses the program associated with the file type.
                // Failure is only logged, since the file has already been written.
                Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
            }
            catch (Exception)
            {
                Log.GeneralLog.writeLog("Could not open the saved file. Please open it manually (" + filename + ").",
                    LogWeight.Warn, LogSource.Guild);
            }
        }, "saveGuildDump", false);
        thread?.Start();
    }

    private string CreateCSVDump()
    {
        string seperator = ";";
        // yes yes, I know... I could use a csv library, but it is way too overkill for now
        StringBuilder b = new();
        // The header column order must stay identical to the value order built for each player
        // below.
        b.AppendLine(
            Resources.Name + seperator +
            Resources.Rank + seperator +
            Resources.Ehre + seperator +
            Resources.Level + seperator +
            Resources.Scrapbook + seperator +
            Resources.Strength + seperator +
            Resources.Intelligence + seperator +
            Resources.Dexterity + seperator +
            Resources.Stamina + seperator +
            Resources.Luck + seperator +
            Resources.MedalAdventure + seperator +
            Resources.MedalFriendship + seperator +
            Resources.MedalGladiator + seperator +
            Resources.MedalHeroe + seperator +
            Resources.MedalHonor + seperator +
            Resources.MedalMerchant + seperator +
            Resources.MedalProgress + seperator +
            Resources.MedalWork + seperator +
            Resources.Mount + seperator +
            Resources.Potion1 + seperator +
            Resources.Potion2 + seperator +
            Resources.Potion3 + seperator +
            Resources.Mirror + seperator +
            Resources.LastOnline + seperator +
            Resources.DonatedGoldSkill + seperator +
            Resources.DonatedInstrSkill);
        foreach (GuildPlayer player in Member)
        {
            // Mirror progress is read from the Player type, not from the row's player, so every
            // row gets the same value.
            List<object> playerValue =
            [
                player.Name,
                player.Rank,
                player.Honor,
                player.Level,
                Math.Round(player.Album?.Progress ?? 0d),
                player.Strength,
                player.Intelligence,
                player.Dexterity,
                player.Constitution,
                player.Luck,
                0, // medal adventure is not available
                0, // medal friendship is not available
                0, // medal gladiator is not available
                0, // medal heroe is not available
                0, // medal honor is not available
                0, // medal merchant is not available
                0, // medal progress is not available
                0, // medal work is not available
                player.Mount?.Speed() ?? 0, player.Potion1,
                player.Potion2,
                player.Potion3,
                Player.MirrorProgress,
                player.LastOnline,
                player.OwnTreasureSkill,
                player.OwnMasterSkill
            ];
            b.AppendLine(string.Join(seperator, playerValue.ToArray()));
        }

        return b.ToString();
    }

    internal void UpdateMemberPotions(string owngrouppotion)
    {
        // The trailing comma is trimmed so the split does not end with an empty item. Each member
        // takes six items, and potions sit at offsets 0, 2 and 4 of its group.
        string[] items = owngrouppotion.TrimEnd(',').Split(',');
        int memberCount = int.Min(items.Length / 6, Member.Length);

        // Example: 12 items and 3 members gives memberCount 2. The second member reads items 6, 8
        // and 10, and the third member is left unchanged.
        for (int i = 0, j = 0; i < memberCount; i++)
        {
            ref GuildPlayer m = ref Member[i];
            m.Potion1 = CreatePotion(items[j]);
            j += 2;
            m.Potion2 = CreatePotion(items[j]);
            j += 2;
            m.Potion3 = CreatePotion(items[j]);
            j += 2;
        }
    }

    private static Potion? CreatePotion(string value)
    {
        // "0" means an empty potion slot. Otherwise type and size are both parsed from the same
        // string, and the expiry is left at the default DateTime.
        return value == "0"
            ? null
            : new Potion(Potion.GetPotionType(value), Potion.GetPotionSize(value), new DateTime());
    }
}
