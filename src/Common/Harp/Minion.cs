/*
 * Lists three minion kinds, numbered from zero upward.
 */
namespace TorleLix.Common.Harp
{
    internal enum Minion
    {
        Skeleton = 0,
        Hound = 1,
        Golem = 2
    }
}
