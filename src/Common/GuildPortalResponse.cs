/*
 * Records a guild portal fight, tags its rounds with the current portal monster and logs the level
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

public class GuildPortalResponse : BaseResponse
{
    public GuildPortalResponse(BattleReward reward, FightRound[] fight, Account acc, ICommand cmd) : base(acc, cmd, "")
    {
        Rounds = fight.ToList();
        Success = reward.Won;
        var monster = (Monster)Account.Guild!.Portal!.CurrentMonster!;
        // The level is the monster's 1-based position in GuildPortal.Monster, so a monster not in
        // that list gives 0.
        OldLevel = GuildPortal.Monster.IndexOf(monster) + 1;
        // Replaces each round's foe name and health with the portal monster's.
        foreach (FightRound round in Rounds) (round.FoeName, round.FoeHealth) = (monster.Name, monster.Health);
        if (Success) NewLevel = OldLevel + 1;
        else NewLevel = OldLevel;
        Account.Log.writeLog(
            string.Format(Success ? Resources.PortalErfolg : Resources.PortalNiederlage, OldLevel, NewLevel),
            LogWeight.Info,
            LogSource.Guild);
    }

    public List<FightRound> Rounds { get; }
    public int OldLevel { get; }
    public int NewLevel { get; }
    public bool Success { get; }
}
