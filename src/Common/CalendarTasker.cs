namespace TorleLix.Common;

/// <summary>
/// Tasker slot for the daily calendar; the account's cycle runs nothing of it yet.
/// </summary>
public sealed class CalendarTasker(Account acc) : Tasker(acc, LogSource.Rewards);
