namespace TorleLix.Common;

/// <summary>
/// The hellevator event of an account as the server last sent it (keys gtsave, gttime,
/// gtbracketlist); nothing in the bot plays it.
/// </summary>
public sealed class Hellevator
{
    public long[] Save { get; private set; } = [];
    public long[] Times { get; private set; } = [];
    public string Bracket { get; private set; } = "";

    public void updateGtsave(string gtsave) => Save = SFTools.MakeLongList(gtsave);

    public void updateGttime(string gttime) => Times = SFTools.MakeLongList(gttime);

    public void updateGtbracket(string gtbracketlist) => Bracket = gtbracketlist;
}
