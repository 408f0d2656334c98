namespace TorleLix.Common;

/// <summary>
/// Tasker slot for arena fights; the account's cycle runs nothing of it yet.
/// </summary>
public sealed class ArenaTasker(Account acc) : Tasker(acc, LogSource.Arena);
