namespace TorleLix.Common;

/// <summary>
///     A daily time window. <see cref="Start" /> and <see cref="End" /> are local wall-clock times
///     of day; when <see cref="End" /> is earlier than <see cref="Start" /> the window wraps past
///     midnight. <see cref="Start" /> equal to <see cref="End" /> means the window is unrestricted.
/// </summary>
public readonly struct TimeWindow(TimeSpan start, TimeSpan end)
{
    public TimeSpan Start { get; } = start;

    public TimeSpan End { get; } = end;

    public bool IsUnrestricted => Start == End;

    /// <summary>
    ///     Total time available when the window recurs daily — <see cref="End" /> minus
    ///     <see cref="Start" />, wrapped past midnight when needed. Unrestricted counts as a full day.
    /// </summary>
    public TimeSpan TotalDuration
    {
        get
        {
            if (IsUnrestricted)
                return TimeSpan.FromDays(1);

            // A wrapping window adds a day, e.g. 22:00 to 06:00 -> -16h + 24h = 8h.
            return Start <= End ? End - Start : End - Start + TimeSpan.FromDays(1);
        }
    }

    /// <summary>
    ///     Returns whether the given time of day lies inside the window.
    /// </summary>
    public bool Contains(TimeSpan time)
    {
        if (IsUnrestricted)
            return true;

        // Both ends are inclusive. For 22:00 to 06:00, the times 23:00 and 06:00 lie inside while
        // 12:00 does not.
        return Start <= End
            ? time >= Start && time <= End
            : time >= Start || time <= End;
    }
}
