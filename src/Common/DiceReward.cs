/*
 * Holds the dice type won and the reward amount.
 */
using System;

namespace TorleLix.Common;

public sealed record DiceReward(DiceType Type, double Amount);
