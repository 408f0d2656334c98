namespace TorleLix.Common;

/// <summary>
/// Kind of a mail (see the <see cref="Mail"/> constructor): fight logs of type 0 are 6 plus the
/// numeric subject (0 lost, 1 won), guild fights 26 plus it, other fight logs keep their type and
/// other mail is 20 plus its type. WonFight is the arena win under its second name.
/// </summary>
public enum MessageType
{
    Normal = 0,
    LostFight = 6,
    WinHarenaFight = 7,
    WonFight = WinHarenaFight,
    FortressDefenseNoPossibleAttack = 10,
    GuildInvite = 21,
    GuildKick = 22,
    GuildDeleted = 23,
    LostGuildFight = 26,
    WinGuildFight = 27
}
