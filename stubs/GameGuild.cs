// Stand-in for the game server (cmd.php): a guild, its members' shares, and the guild commands that
// change them. The guild save is written at the positions Guild.UpdateGroupSave reads.
using TorleLix.Common;

namespace TorleLix.Stubs;

/// <summary>One member: rank code (1 founder, 2 officer, 3 member), donation points, sign-up code (1 defense, 10 attack).</summary>
public sealed class GameGuildMember(GameCharacter character, int rank)
{
    public GameCharacter Character { get; } = character;
    public int Rank { get; set; } = rank;
    public long[] Points { get; } = new long[3]; // by GuildBuildingType
    public int SignUp { get; set; }
    public long Joined { get; set; } = GameCharacter.Now - 7 * 86400;
    /// <summary>Hydra battles left today and the time of the next free one.</summary>
    public int PetBattles { get; set; } = 2;
    public long NextFreePetBattle { get; set; }
    public long LastPortalFight { get; set; }
}

public sealed class GameGuild(string name, long id)
{
    public string Name { get; } = name;
    public long Id { get; } = id;
    public List<GameGuildMember> Members { get; } = [];
    public long[] Levels { get; } = [10, 10, 10]; // by GuildBuildingType
    public int Honor { get; set; } = 1000;
    public int HydraId { get; set; } = 1;
    /// <summary>The guild portal monsters defeated (GuildPortal.Progress).</summary>
    public int PortalProgress { get; set; }
    /// <summary>The guild the next fight is against (Guild.IsRaid: 1000000 for a raid), and its time.</summary>
    public long AttackedId { get; set; }
    public long NextFight { get; set; }
    /// <summary>The guild that attacks this one next, and the time of that defense.</summary>
    public long AttackingId { get; set; }
    public long NextDefense { get; set; }
    /// <summary>The guild chat, oldest first: "time author:§ text" with the text escaped.</summary>
    public List<string> Chat { get; } = [];

    public GameGuildMember? MemberOf(GameCharacter c) => Members.FirstOrDefault(m => m.Character == c);

    /// <summary>Silver for a character's next point in a building: 100 gold a point it already has, and one.</summary>
    public static long Price(long points) => 100_00L * (points + 1);

    /// <summary>The guild keys of a member's state.</summary>
    public void Write(GameCharacter c, GameAnswer a)
    {
        var me = MemberOf(c)!;
        var s = new long[495];
        s[0] = Id;
        s[3] = Members.Count;
        s[6] = Levels[(int)GuildBuildingType.Treasure];
        s[7] = Levels[(int)GuildBuildingType.Instructor] | (long)PortalProgress << 16;
        s[13] = Honor;
        for (var i = 0; i < Members.Count; i++)
        {
            var m = Members[i];
            s[14 + i] = m.Character.PlayerId;
            s[64 + i] = m.Character.Level;
            s[114 + i] = GameCharacter.Now;
            s[214 + i] = m.Points[(int)GuildBuildingType.Treasure];
            s[264 + i] = m.Points[(int)GuildBuildingType.Instructor];
            s[314 + i] = m.Rank;
            s[164 + i] = m.LastPortalFight;
            s[390 + i] = m.Points[(int)GuildBuildingType.GuildPet];
            s[445 + i] = m.SignUp;
        }
        (s[364], s[365], s[366], s[367]) = (AttackedId, NextFight, AttackingId, NextDefense);
        s[377] = HydraId;
        s[378] = (int)Levels[(int)GuildBuildingType.GuildPet];
        a.Add("owngroupname", Name);
        a.Add("owngrouprank", 1);
        a.Add("owngroupmember", string.Join(",", Members.Select(m => m.Character.Name)));
        a.Add("owngroupsave", s);
        a.Add("charactergroup", new[] { me.Joined, me.PetBattles, me.NextFreePetBattle });
        a.Add("chathistory", Enumerable.Reverse(Chat));
        a.Add("groupskillprice", me.Points.SelectMany(p => new[] { Price(p), c.Silver / Price(p) }));
    }
}

public sealed partial class GameServer
{
    /// <summary>Makes a guild of the given characters; the first one founds it.</summary>
    public GameGuild AddGuild(string name, params GameCharacter[] members)
    {
        var guild = new GameGuild(name, Interlocked.Increment(ref nextPlayerId));
        foreach (var c in members)
        {
            guild.Members.Add(new GameGuildMember(c, guild.Members.Count == 0 ? 1 : 3));
            c.Guild = guild;
        }
        return guild;
    }

    /// <summary>Arguments: building, the character's points in it. A point costs GameGuild.Price and raises the building a level.</summary>
    private static GameAnswer? IncreaseGuildSkill(GameCharacter c, long[] n, string[] a)
    {
        if (c.Guild?.MemberOf(c) is not { } me || n[0] is < 0 or > 2) return GameAnswer.Error("cannot do this right now");
        var building = (int)n[0];
        if (me.Points[building] != n[1]) return GameAnswer.Error("cannot do this right now");
        var price = GameGuild.Price(me.Points[building]);
        if (c.Silver < price) return GameAnswer.Error("need more gold");
        c.Silver -= price;
        me.Points[building]++;
        c.Guild.Levels[building]++;
        return null;
    }

    /// <summary>Argument: mushroom. A hydra battle of the day: the free one once an hour, else a mushroom.</summary>
    private static GameAnswer? AttackHydra(GameCharacter c, long[] n, string[] a)
    {
        if (c.Guild?.MemberOf(c) is not { } me || c.Guild.HydraId == 0 || me.PetBattles < 1) return GameAnswer.Error("cannot do this right now");
        var free = me.NextFreePetBattle <= GameCharacter.Now;
        if (!free && (n[0] == 0 || c.Mushrooms < 1)) return GameAnswer.Error("cannot do this right now");
        if (free) me.NextFreePetBattle = GameCharacter.Now + 3600;
        else c.Mushrooms--;
        me.PetBattles--;
        return GameState.Fight(c, "Hydra", 0, 0, answer: GameState.Write(c));
    }

    /// <summary>Starts the guild's next raid in an hour, unless a fight is pending.</summary>
    private static GameAnswer? StartRaid(GameCharacter c, long[] n, string[] a)
    {
        if (c.Guild?.MemberOf(c) is not { Rank: 1 or 2 } || c.Guild.NextFight > GameCharacter.Now) return GameAnswer.Error("cannot do this right now");
        (c.Guild.AttackedId, c.Guild.NextFight) = (1000000, GameCharacter.Now + 3600);
        return null;
    }

    /// <summary>A guild portal fight, once a day a member; it is won and the portal moves on.</summary>
    private static GameAnswer? GuildPortalBattle(GameCharacter c, long[] n, string[] a)
    {
        if (c.Guild?.MemberOf(c) is not { } me || me.LastPortalFight / 86400 == GameCharacter.Now / 86400) return GameAnswer.Error("cannot do this right now");
        me.LastPortalFight = GameCharacter.Now;
        c.Guild.PortalProgress++;
        return GameState.Fight(c, "Guild portal", 0, 0, answer: GameState.Write(c));
    }

    /// <summary>Argument: the message, as the program sends it. It goes into the guild chat.</summary>
    private static GameAnswer? GuildChat(GameCharacter c, long[] n, string[] a)
    {
        if (c.Guild is null) return GameAnswer.Error("cannot do this right now");
        c.Guild.Chat.Add($"{DateTime.UtcNow:HH:mm} {c.Name}:§ {GameState.Enc(string.Join("/", a))}");
        return null;
    }

    /// <summary>Signs the character up for the guild's next attack (10) or defense (1).</summary>
    private static GameAnswer? SignUp(GameCharacter c, int code)
    {
        if (c.Guild?.MemberOf(c) is not { } me) return GameAnswer.Error("cannot do this right now");
        if (me.SignUp % (code * 10) >= code) return GameAnswer.Error("cannot do this right now");
        me.SignUp += code;
        return null;
    }
}
