/*
 * Holds one reward as a kind and an amount, mapping the raw numeric kind through ParseReward at
 * construction.
 */
using System;
using TorleLix.Common;

namespace TorleLix.Common
{
    public readonly struct Reward
    {
        public Reward(long type, long amount)
        {
            Type = RewardTypeExtensions.ParseReward(type);
            Amount = amount;
        }

        public RewardType Type { get; }

        public long Amount { get; }
    }
}
