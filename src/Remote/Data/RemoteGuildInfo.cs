/*
 * Exposes this account's own guild to remote callers. The two-argument constructor copies levels,
 * members, portal, hydra, raids, fight times, chat and donation data from a Guild and its Account,
 * and keeps both references for the operations. Each operation first refuses when a reference it
 * uses is null, as both are after the parameterless constructor. It then checks its input, makes
 * one game call and turns the game's Response into a result. The fight-starting operations share
 * one mapping from StartFightResult, and chat is filtered under a lock on the guild's message
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TorleLix.Common;

namespace TorleLix.Remote.Data
{
    /// <summary>
    /// This account's own guild, as much of it as the game sends.
    /// </summary>
    [RemoteAccess(HttpMethod.OPTIONS | HttpMethod.GET | HttpMethod.POST)]
    public class RemoteGuildInfo : RemoteBaseClass
    {
        /// <summary>
        /// Both references stay null after the parameterless constructor. Each operation tests the
        /// ones it uses and refuses with "Unknown account" before any game call.
        /// </summary>
        private readonly Guild _guild;
        private readonly Account _account;

        // How many guild chat messages the info carries.
        private const int ChatHistoryLength = 50;

        [DataMember(true)]
        public string Name { get; set; } = "";
        [DataMember(false)]
        public string Description { get; set; } = "";

        /// <summary>
        /// Leaves _guild and _account null, so every operation on such an instance is refused, and
        /// the properties keep their initial values.
        /// </summary>
        public RemoteGuildInfo() : base("RemoteGuildInfo") { }

        public RemoteGuildInfo(Guild guild, Account account) : base("RemoteGuildInfo")
        {
            _guild = guild;
            _account = account;
            Name = guild.Name;
            HallOfFameRank = guild.Rank;
            Honor = guild.Honor;
            FortressLevel = guild.Fortress;
            TreasureLevel = guild.Treasure;
            // The game's Master building is reported as the instructor. UpgradeBuilding and
            // OwnSkillLevels also map Instructor to the Master calls and fields.
            InstructorLevel = guild.Master;
            KnightHallLevel = guild.KnightHall;
            GuildPetLevel = guild.GuildPetLevel;
            GuildPetId = guild.GuildPetID;
            Description = guild.GuildInfo;
            EmblemCode = guild.CoatCode;

            var members = guild.Member;
            // Every entry of the Member array becomes a RemoteGuildMember, so as built here
            // MemberCount equals Members.Count.
            MemberCount = members.Length;
            // In the game's order.
            Members = members.Select(m => new RemoteGuildMember(m)).ToList();

            Portal = new RemoteGuildPortal(guild.Portal);
            // Hydra is created only for a nonzero pet id and stays null otherwise. FightHydra
            // refuses on the same zero test.
            if (guild.GuildPetID != 0)
                Hydra = new RemoteGuildHydra(guild, account);

            NextRaid = guild.NextRaid;
            FinishedRaids = guild.FinishedRaids;

            // A null message list leaves ChatHistory as the empty list from its initializer, so
            // the query never runs on null.
            var messages = guild.Messages;
            if (messages != null)
            {
                // The list's monitor is held while it is filtered and copied, which only keeps out
                // writers that lock the same list. Hidden whispers are removed before TakeLast, so
                // they use up none of the ChatHistoryLength places. Of 70 messages with 10 hidden
                // whispers, the last 50 of the remaining 60 are kept, oldest first.
                lock (messages)
                {
                    // From a whisper only the author or the receiver sees it.
                    ChatHistory = messages
                        .Where(m => m is not WhisperMessage whisper || whisper.Author == account.Name || whisper.Receiver == account.Name)
                        .TakeLast(ChatHistoryLength)
                        .Select(m => new RemoteGuildChatMessage(m))
                        .ToList();
                }
            }

            NextFight = guild.NextFight;
            NextDefense = guild.NextDefense;
            AttackStatus = account.AttackStatus;
            // Each entry pairs a building with a tuple whose first item becomes Gold and whose
            // second becomes MaxAffordableIncreases. A null list leaves the empty initializer, and
            // a building listed twice would make ToDictionary throw.
            var prices = guild.GuildSkillPrice;
            if (prices != null)
                SkillPrices = prices.ToDictionary(
                    kv => kv.Item1,
                    kv => new RemoteGuildSkillPrice { Gold = kv.Item2.Item1, MaxAffordableIncreases = kv.Item2.Item2 });
            // Only the three buildings UpgradeBuilding accepts get an entry, each read from the
            // account rather than from the guild.
            OwnSkillLevels = new Dictionary<GuildBuildingType, long>
            {
                [GuildBuildingType.Treasure] = account.OwnTreasureSkill,
                [GuildBuildingType.Instructor] = account.OwnMasterSkill,
                [GuildBuildingType.GuildPet] = account.GuildPetSkill
            };
        }

        [DataMember(true)]
        public int HallOfFameRank { get; set; }
        [DataMember(true)]
        public int Honor { get; set; }
        [DataMember(true)]
        public int FortressLevel { get; set; }
        [DataMember(true)]
        public int TreasureLevel { get; set; }
        [DataMember(true)]
        public int InstructorLevel { get; set; }
        [DataMember(true)]
        public int KnightHallLevel { get; set; }
        [Comment("the guild pet's level from all members' donations, this account's share is in OwnSkillLevels")]
        [DataMember(true)]
        public int GuildPetLevel { get; set; }
        [Comment("which pet the guild uses as its guild pet")]
        [DataMember(true)]
        public int GuildPetId { get; set; }
        [Comment("the guild's emblem as the game encodes it")]
        [DataMember(false)]
        public string EmblemCode { get; set; } = "";
        [Comment("all members in the game's order, invited players included")]
        [DataMember(false)]
        public List<RemoteGuildMember> Members { get; set; } = new();
        [DataMember(true)]
        public int MemberCount { get; set; }
        [DataMember(false)]
        public RemoteGuildPortal Portal { get; set; }
        [Comment("the guild pet's hydra, if the guild has a pet")]
        [DataMember(false)]
        public RemoteGuildHydra Hydra { get; set; }
        [DataMember(true)]
        public GuildRaidType NextRaid { get; set; }
        [DataMember(true)]
        public int FinishedRaids { get; set; }
        [DataMember(true)]
        public DateTime NextFight { get; set; }
        [DataMember(true)]
        public DateTime NextDefense { get; set; }
        [Comment("whether this account is signed up for the next fight")]
        [DataMember(true)]
        public AttackState AttackStatus { get; set; }
        [Comment("the latest guild chat messages, oldest first")]
        [DataMember(false)]
        public List<RemoteGuildChatMessage> ChatHistory { get; set; } = new();
        [Comment("cost of this account's next donation point per building")]
        [DataMember(false)]
        public Dictionary<GuildBuildingType, RemoteGuildSkillPrice> SkillPrices { get; set; } = new();
        [Comment("this account's own donation points per building")]
        [DataMember(false)]
        public Dictionary<GuildBuildingType, long> OwnSkillLevels { get; set; } = new();

        /// <summary>
        /// Checks run in a fixed order: references, blank text, unloaded chat, then whisper syntax.
        /// A text that IsWhisperCommand recognizes but TrySplitWhisper can't split into name and
        /// text is refused without a game call. A null reply from send is reported as done, and any
        /// other reply is converted as it is.
        /// </summary>
        [OperationContract]
        [Comment("sends a message to the guild chat")]
        public RemoteActionResult SendMessage(string message)
        {
            if (_guild == null || _account == null)
                return RemoteActionResult.Refused("Unknown account");
            if (string.IsNullOrWhiteSpace(message))
                return RemoteActionResult.Refused("The message is empty");
            // A null message list is what marks the chat as not loaded. The same test decides
            // whether the constructor filled ChatHistory.
            if (_guild.Messages == null)
                return RemoteActionResult.Refused("The guild chat is not loaded yet");
            if (Guild.IsWhisperCommand(message) && !Guild.TrySplitWhisper(message, out _, out _))
                return RemoteActionResult.Refused("A whisper needs a name and a text: @Name text");

            var response = _guild.send(_account, message);
            return response == null ? RemoteActionResult.Done() : RemoteActionResult.From(response);
        }

        /// <summary>
        /// The target is a fresh Player holding only the account's server and the given name, so it
        /// need not be a guild member. Unlike SendMessage, a null reply from whisper is read as the
        /// chat not being loaded.
        /// </summary>
        [OperationContract]
        [Comment("sends a private whisper to a player")]
        public RemoteActionResult Whisper(RemoteWhisperRequest request)
        {
            if (_guild == null || _account == null)
                return RemoteActionResult.Refused("Unknown account");
            // request?.Target covers a null request: IsNullOrWhiteSpace gets null and returns
            // true, so the second test, which reads request.Message, is never evaluated.
            if (string.IsNullOrWhiteSpace(request?.Target) || string.IsNullOrWhiteSpace(request.Message))
                return RemoteActionResult.Refused("Target and message must not be empty");

            var target = new Player(_account.Server) { Name = request.Target };
            var response = _guild.whisper(_account, request.Message, target);
            return response == null
                ? RemoteActionResult.Refused("The guild chat is not loaded yet")
                : RemoteActionResult.From(response);
        }

        /// <summary>
        /// Needs only the account. The command's reply, success or error, is converted unchanged.
        /// </summary>
        [OperationContract]
        [Comment("signs this account up for the next attack, see NextFight")]
        public RemoteActionResult JoinAttack()
        {
            if (_account == null)
                return RemoteActionResult.Refused("Unknown account");
            return RemoteActionResult.From(_account.Send(new JoinAttackCommand()));
        }

        /// <summary>
        /// Works like JoinAttack but sends the defense command, and _guild isn't needed.
        /// </summary>
        [OperationContract]
        [Comment("signs this account up for the next defense, see NextDefense")]
        public RemoteActionResult JoinDefense()
        {
            if (_account == null)
                return RemoteActionResult.Refused("Unknown account");
            return RemoteActionResult.From(_account.Send(new JoinDefenseCommand()));
        }

        /// <summary>
        /// No rank is checked here. Whatever Guild.StartRaid returns, including ERR_NO_PERMISSION,
        /// is mapped by FromFightResult.
        /// </summary>
        [OperationContract]
        [Comment("starts the next guild raid, needs leader or officer rank")]
        public RemoteActionResult StartRaid()
        {
            if (_account == null)
                return RemoteActionResult.Refused("Unknown account");
            var result = Guild.StartRaid(_account, out var response);
            return FromFightResult(result, response);
        }

        /// <summary>
        /// The target guild is looked up or fetched by name before fighting, and a null lookup is
        /// refused without a fight call. As in StartRaid, rank is left to the fight call's result.
        /// </summary>
        [OperationContract]
        [Comment("attacks another guild by name, needs leader or officer rank")]
        public RemoteActionResult AttackGuild(string targetGuildName)
        {
            if (_account == null)
                return RemoteActionResult.Refused("Unknown account");
            if (string.IsNullOrWhiteSpace(targetGuildName))
                return RemoteActionResult.Refused("The guild name is empty");
            var target = Guild.GetOrFetchGuildByName(targetGuildName, _account);
            if (target == null)
                return RemoteActionResult.Refused("There is no such guild");
            var result = Guild.StartGuildFight(target, _account, out var response);
            return FromFightResult(result, response);
        }

        /// <summary>
        /// The invitee is built from the name and the account's server, as in Whisper. Whether such
        /// a player exists isn't checked before the call.
        /// </summary>
        [OperationContract]
        [Comment("invites a player to the guild")]
        public RemoteActionResult InvitePlayer(string playerName)
        {
            if (_account == null)
                return RemoteActionResult.Refused("Unknown account");
            if (string.IsNullOrWhiteSpace(playerName))
                return RemoteActionResult.Refused("The player name is empty");
            return RemoteActionResult.From(Guild.InviteGuild(new Player(_account.Server) { Name = playerName }, _account));
        }

        /// <summary>
        /// Only a current member found by MemberNamed can be promoted. A null reply from Promote
        /// becomes a refusal instead of a success.
        /// </summary>
        [OperationContract]
        [Comment("promotes a guild member (member -> officer -> leader)")]
        public RemoteActionResult PromoteMember(string playerName)
        {
            if (_guild == null || _account == null)
                return RemoteActionResult.Refused("Unknown account");
            var member = MemberNamed(playerName);
            if (member == null)
                return RemoteActionResult.Refused("There is no member with this name");
            var response = Guild.Promote(member, _account);
            return response == null ? RemoteActionResult.Refused("This member can't be promoted") : RemoteActionResult.From(response);
        }

        /// <summary>
        /// Looks the member up the same way as PromoteMember before the kick call, so a name
        /// outside the guild never reaches the game.
        /// </summary>
        [OperationContract]
        [Comment("kicks a guild member")]
        public RemoteActionResult KickMember(string playerName)
        {
            if (_guild == null || _account == null)
                return RemoteActionResult.Refused("Unknown account");
            var member = MemberNamed(playerName);
            if (member == null)
                return RemoteActionResult.Refused("There is no member with this name");
            return RemoteActionResult.From(Guild.Kick(member, _account));
        }

        [OperationContract]
        [Comment("changes the guild description, needs the founder rank")]
        public RemoteActionResult ChangeDescription(string description)
        {
            if (_guild == null || _account == null)
                return RemoteActionResult.Refused("Unknown account");
            // The founder rank is tested locally, so other ranks are refused without a game call.
            if (_account.GuildRank != GuildRank.Founder)
                return RemoteActionResult.Refused("Only the guild founder can change the description");
            // The guild's current emblem code is sent with the new text, because ChangeGuildInfo
            // takes both.
            return RemoteActionResult.From(Guild.ChangeGuildInfo(_account, description, _guild.CoatCode));
        }

        /// <summary>
        /// The building type is checked before the switch, then one upgrade call is made for it.
        /// Costs and affordability aren't checked here; SkillPrices shows them.
        /// </summary>
        [OperationContract]
        [Comment("donates one point to the given building, see SkillPrices for the cost")]
        public RemoteActionResult UpgradeBuilding(GuildBuildingType type)
        {
            if (_account == null)
                return RemoteActionResult.Refused("Unknown account");
            // Only these three buildings have an arm. Any other value is refused before the switch.
            if (type != GuildBuildingType.Treasure && type != GuildBuildingType.Instructor && type != GuildBuildingType.GuildPet)
                return RemoteActionResult.Refused("This building can't be upgraded here");
            Response response = type switch
            {
                GuildBuildingType.Treasure => Guild.UpgradeTreasureOfGold(_account),
                GuildBuildingType.Instructor => Guild.UpgradeMaster(_account),
                GuildBuildingType.GuildPet => Guild.UpgradeGuildPet(_account)
            };
            // A null reply from the upgrade call is reported as an unknown account.
            return response == null ? RemoteActionResult.Refused("Unknown account") : RemoteActionResult.From(response);
        }

        /// <summary>
        /// The order matters: pet presence, a fresh poll, fights left, then the free-time test, so
        /// the last two read the account as the poll left it. The tasker's fight runs only after
        /// all of these pass.
        /// </summary>
        [OperationContract]
        [Comment("fights the guild pet's hydra once. Refused while the free fight isn't ready, unless Mushrooms is set")]
        public RemoteFightResult FightHydra(RemoteHydraFightRequest request)
        {
            if (_guild == null || _account == null)
                return RemoteFightResult.Refused("Unknown account");
            if (_guild.GuildPetID == 0)
                return RemoteFightResult.Refused("The guild has no pet yet");

            // A failed poll is refused with the game's own error text.
            var load = _account.Send(new PollCommand());
            if (load.IsError)
                return RemoteFightResult.Refused(load.ErrorString);
            if (_account.GuildRemainingPetBattles <= 0)
                return RemoteFightResult.Refused("No hydra fights left today");

            var free = _account.GuildNextFreePetBattle;
            // A fight is free when the next free time is at or before the local clock. A time one
            // second ago makes the fight free, so it needs no mushroom.
            var isFree = free <= DateTime.Now;
            // A null request counts as Mushrooms false, so without a request only a free fight
            // goes ahead. The refusal shows the free time in the round-trip "O" format.
            if (!isFree && request?.Mushrooms != true)
                return RemoteFightResult.Refused($"The next free fight is at {free:O}");

            // The mushroom change is after minus before. A paid fight that spends one mushroom
            // reports -1, and a free fight reports 0 if nothing else changed the count.
            var mushroomsBefore = _account.Mushrooms;
            // !isFree is true exactly when the fight is to be paid with a mushroom.
            var result = _account.Taskers.Guild.FightHydra(!isFree);
            return RemoteFightResult.From(result, _account.Mushrooms - mushroomsBefore);
        }

        /// <summary>
        /// Matches names exactly and case-sensitively with == and returns the first hit. It gives
        /// null when nobody matches, or when _guild is null through the ?. chain.
        /// </summary>
        private GuildPlayer MemberNamed(string playerName)
        {
            return _guild?.Member.FirstOrDefault(m => m.Name == playerName);
        }

        /// <summary>
        /// An OtherError that comes with an error Response passes the server's own message through;
        /// without one, it falls to the generic text. Every other result maps to a fixed refusal,
        /// and Ok becomes Done.
        /// </summary>
        private static RemoteActionResult FromFightResult(StartFightResult result, Response response)
        {
            if (result == StartFightResult.OtherError && response != null && response.IsError)
                return RemoteActionResult.From(response);
            return result switch
            {
                StartFightResult.Ok => RemoteActionResult.Done(),
                StartFightResult.ERR_GUILD_ALREADY_UNDER_ATTACK => RemoteActionResult.Refused("The guild is already fighting"),
                StartFightResult.ERR_GUILD_FIGHT_TOO_EXPENSIVE => RemoteActionResult.Refused("The guild can't afford it"),
                StartFightResult.ERR_GUILD_NOT_FOUND => RemoteActionResult.Refused("There is no such guild"),
                StartFightResult.ERR_3000_POINTS => RemoteActionResult.Refused("The honor difference is too big"),
                StartFightResult.ERR_NO_PERMISSION => RemoteActionResult.Refused("Needs leader or officer rank"),
                StartFightResult.OtherError => RemoteActionResult.Refused("The game server refused it, see the account log")
            };
        }
    }

    /// <summary>
    /// Cost of one donation point for one building. Gold is already in gold, MaxAffordableIncreases is a count.
    /// </summary>
    public class RemoteGuildSkillPrice : RemoteBaseClass
    {
        /// <summary>
        /// RemoteGuildInfo fills this in from the guild's price tuples. The parameterless
        /// constructor leaves both values at 0.
        /// </summary>
        public RemoteGuildSkillPrice() : base("RemoteGuildSkillPrice") { }
        [DataMember(true)]
        public double Gold { get; set; }
        [DataMember(true)]
        public int MaxAffordableIncreases { get; set; }
    }

    /// <summary>
    /// One guild member as the game sends.
    /// </summary>
    public class RemoteGuildMember : RemoteBaseClass
    {
        public RemoteGuildMember() : base("RemoteGuildMember") { }

        /// <summary>
        /// The three point values come from the same skill fields that OwnSkillLevels reads on the
        /// account: OwnTreasureSkill, OwnMasterSkill and GuildPetSkill.
        /// </summary>
        public RemoteGuildMember(GuildPlayer member) : base("RemoteGuildMember")
        {
            Name = member.Name;
            Level = member.Level;
            GuildRank = member.GuildRank;
            LastOnline = member.LastOnline;
            AttackStatus = member.AttackStatus;
            PortalFought = member.HasGuildPortalFought;
            TreasurePoints = member.OwnTreasureSkill;
            InstructorPoints = member.OwnMasterSkill;
            GuildPetPoints = member.GuildPetSkill;
        }

        [DataMember(true)]
        public string Name { get; set; } = "";
        [DataMember(true)]
        public int Level { get; set; }
        [DataMember(true)]
        public GuildRank GuildRank { get; set; }
        [DataMember(true)]
        public DateTime LastOnline { get; set; }
        [Comment("whether the member is signed up for the next fight")]
        [DataMember(true)]
        public AttackState AttackStatus { get; set; }
        [Comment("whether the member fought the guild portal today")]
        [DataMember(true)]
        public bool PortalFought { get; set; }
        [DataMember(true)]
        public int TreasurePoints { get; set; }
        [DataMember(true)]
        public int InstructorPoints { get; set; }
        [DataMember(true)]
        public long GuildPetPoints { get; set; }
    }

    /// <summary>
    /// The current guild portal as the game sends.
    /// </summary>
    public class RemoteGuildPortal : RemoteBaseClass
    {
        public RemoteGuildPortal() : base("RemoteGuildPortal") { }

        /// <summary>
        /// Monster fields keep their defaults, an empty name and zeros, when the portal has no
        /// current monster.
        /// </summary>
        public RemoteGuildPortal(GuildPortal portal) : base("RemoteGuildPortal")
        {
            Progress = portal.Progress;
            LifePercent = portal.LifePercent;
            IsCompleted = portal.isCompleted;
            var monster = portal.CurrentMonster;
            if (monster != null)
            {
                MonsterName = monster.Name;
                MonsterLevel = monster.Level;
                MonsterClass = monster.Class;
                MonsterHealth = monster.Health;
            }
        }

        [Comment("the portal progress as the game sends it")]
        [DataMember(true)]
        public int Progress { get; set; }
        [Comment("the game's percent value for the current monster")]
        [DataMember(true)]
        public double LifePercent { get; set; }
        [Comment("whether the bot considers the portal finished")]
        [DataMember(true)]
        public bool IsCompleted { get; set; }
        [DataMember(true)]
        public string MonsterName { get; set; } = "";
        [DataMember(true)]
        public int MonsterLevel { get; set; }
        [DataMember(true)]
        public ClassType MonsterClass { get; set; }
        [DataMember(true)]
        public long MonsterHealth { get; set; }
    }

    /// <summary>
    /// Options for a guild hydra fight.
    /// </summary>
    public class RemoteHydraFightRequest : RemoteBaseClass
    {
        /// <summary>
        /// FightHydra treats a missing request exactly like one with Mushrooms false.
        /// </summary>
        public RemoteHydraFightRequest() : base("RemoteHydraFightRequest") { }

        [Comment("true pays with a mushroom when the free fight isn't ready. Missing or false refuses such a fight")]
        [DataMember(false)]
        public bool Mushrooms { get; set; }
    }
}
