namespace TorleLix.Common;

/// <summary>
/// The idle game of an account as the server last sent it (key idle); nothing in the bot plays it.
/// </summary>
public sealed class IdleGame
{
    public long[] Values { get; private set; } = [];

    public void Update(string idle) => Values = SFTools.MakeLongList(idle);
}
