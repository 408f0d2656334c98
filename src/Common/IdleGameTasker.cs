namespace TorleLix.Common;

/// <summary>
/// Tasker slot for the idle game; the account's cycle runs nothing of it yet.
/// </summary>
public sealed class IdleGameTasker(Account acc) : Tasker(acc, LogSource.IdleGame);
