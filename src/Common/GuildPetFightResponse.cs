/*
 * Records a guild pet fight and logs its outcome.
 */
using System.Collections.Generic;
using System.Linq;
using TorleLix.Properties;

namespace TorleLix.Common;

public class GuildPetFightResponse : BaseResponse
{
    /// <summary>
    /// Logs the foe's start life, the damage dealt (start minus the last round's remaining life)
    /// and what remains; fight needs at least one round.
    /// </summary>
    public GuildPetFightResponse(BattleReward reward, FightRound[] fight, Account acc, ICommand cmd) : base(acc, cmd, "")
    {
        Rounds = fight.ToList();
        Account.Log.writeLog(string.Format(Resources.HydraAttackResponse, Rounds[0].FoeStartLife,
            Rounds[0].FoeStartLife - Rounds.Last().FoeNewLife, Rounds.Last().FoeNewLife), LogWeight.Info, LogSource.Guild);
    }

    public List<FightRound> Rounds { get; }
}
