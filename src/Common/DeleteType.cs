/*
 * Choices of what to delete, numbered 0 to 6 in declaration order.
 */
namespace TorleLix.Common;

public enum DeleteType
{
    All,
    AllFights,
    WonFights,
    LostFights,
    GuildInvites,
    Read,
    AllSF
}
