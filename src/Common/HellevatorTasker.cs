namespace TorleLix.Common;

/// <summary>
/// Tasker slot for the hellevator; the account's cycle runs nothing of it yet.
/// </summary>
public sealed class HellevatorTasker(Account acc) : Tasker(acc, LogSource.Hellevator);
