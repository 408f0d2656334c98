/*
 * Stores a hellevator fight's reward and floor and logs the result together with the floor number.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public class HellevatorFightResponse : BaseResponse
{
    public HellevatorFightResponse(BattleReward reward, Account acc, long floor, ICommand cmd) : base(acc, cmd, "")
    {
        Reward = reward;
        Floor = floor;
        Account.Log.writeLog(string.Format(Resources.HellevatorFightResult, Floor, Reward.LocalizedResultString),
            LogWeight.Info, LogSource.Hellevator);
    }

    public BattleReward Reward { get; }
    public long Floor { get; }
}
