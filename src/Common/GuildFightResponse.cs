/*
 * Builds the summary of a guild fight from its rounds and the raw reply, then logs it to the
 * guild's accounts. The raw reply supplies outcome, honor and rank, and the rounds supply who
 * fought. Guild members absent from the rounds are listed as having stayed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

public class GuildFightResponse : BaseResponse
{
    public GuildFightResponse(FightRound[] fight, Guild other, Account acc, bool mail, string raw, ICommand cmd) : base(acc,
        cmd, raw)
    {
        var temp = MakeList(raw, false);
        YourPlayer = new List<string>();
        ForeignPlayer = new List<string>();
        Rounds = fight.ToList();
        YourGuild = acc.Guild!;
        ForeignGuild = other;
        IsMailResponse = mail;
        YourGuild.UpdateGuild();
        ForeignGuild.UpdateGuild();
        // Unparsable entries become 0; the reply needs at least nine entries because index 8 is
        // read.
        var numbers = temp.Select(value => SFTools.ConvertToInt32(value, 0, false)).ToArray();
        Win = numbers[0] == 1;
        OldRank = numbers[7];
        NewRank = numbers[8];
        HonorChange = numbers[6];
        foreach (FightRound round in Rounds)
        {
            // Keeps names in first-seen order and drops exact-case duplicates, while the absentee
            // check below compares case-insensitively.
            if (!YourPlayer.Contains(round.YourName)) YourPlayer.Add(round.YourName);
            if (!ForeignPlayer.Contains(round.FoeName)) ForeignPlayer.Add(round.FoeName);
        }

        var players = YourGuild.Member;
        string message = string.Empty;
        // A loss shows the honor change as a positive number, e.g. -15 is reported as 15.
        if (Win) message += string.Format(Resources.GildeGewinnt, ForeignGuild, HonorChange);
        else message += string.Format(Resources.GildeVerliert, ForeignGuild, Math.Abs(HonorChange));

        // Counts as absent any member who is in no round and isn't merely invited.
        var lazyPlayer = YourGuild.Member
            .Where(m => !YourPlayer.Contains(m.Name, StringComparer.OrdinalIgnoreCase) &&
                        m.GuildRank != GuildRank.Invited)
            .Select(m => $" {m.Name} ").ToArray();
        if (lazyPlayer.Length > 0) message += "\n\n" + string.Format(Resources.Kampfverweigerer, lazyPlayer.Join('/'));

        Text = message;
        // Mail replies only build Text; otherwise each member that is an Account gets the text in
        // its own log.
        if (IsMailResponse) return;
        foreach (Account player in players.OfType<Account>())
        {
            player.Log.writeLog(Text, LogWeight.Info, LogSource.Guild);
        }
    }

    public Guild YourGuild { get; }
    public List<string> YourPlayer { get; }
    public Guild ForeignGuild { get; }
    public bool IsMailResponse { get; }
    public List<string> ForeignPlayer { get; }
    public int HonorChange { get; }
    public int OldRank { get; private set; }
    public int NewRank { get; private set; }
    public bool Win { get; }
    public List<FightRound> Rounds { get; }
    public string Text { get; }
}
