/*
 * Reads a reward chest from a packed row: an opened flag, the required points, a reward count,
 * then one pair of longs per reward.
 */
using System;
using System.Collections.Generic;

namespace TorleLix.Common;
public readonly struct RewardChest
{
    public bool Opened { get; }
    public int RequiredPoints { get; }
    public List<Reward> Rewards { get; }

    public RewardChest(ReadOnlySpan<long> data)
    {
        Opened = data[0] != 0;
        RequiredPoints = (int)data[1];

        var rewardCount = (int)data[2];
        Rewards = new List<Reward>();

        for (var i = 0; i < rewardCount; i++)
        {
            // Pairs start after the three header values, so reward i = 2 reads indexes 7 and 8.
            var rewardStart = 3 + i * 2;
            Rewards.Add(new Reward(data[rewardStart], data[rewardStart + 1]));
        }
    }
}
