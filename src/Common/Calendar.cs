/*
 * Holds calendar state: the collected count, the next opening time, and the rewards with their
 * tier and type.
 */
using JetBrains.Annotations;

namespace TorleLix.Common;

public class Calendar
{
    public int Collected;
    public DateTime NextOpenTime;
    public readonly List<CalendarReward> Rewards = [];
}

[UsedImplicitly]
public class CalendarReward
{
    public int Tier;
    public CalendarRewardType Type;
}
