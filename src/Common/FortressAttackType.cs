/*
 * Four fortress attack kinds: normal, or one, fewer or more soldiers.
 */
namespace TorleLix.Common;

public enum FortressAttackType
{
    Normal, OneSoldier, LessSoldiers, MoreSoldiers
}
