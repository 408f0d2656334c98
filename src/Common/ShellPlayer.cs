namespace TorleLix.Common;

/// <summary>
/// The tavern's view of its own account as a player.
/// </summary>
public sealed class ShellPlayer(Account account)
{
    public Account Account { get; } = account;
}
