/*
 * Lists four attack kinds, numbered from zero upward.
 */
namespace TorleLix.Common.Harp
{
    internal enum AttackType
    {
        Weapon = 0,
        Offhand = 1,
        Swoop = 2,
        Minion = 3
    }
}
