/*
 * Names two battle sides, Left as zero and Right as one.
 */
namespace TorleLix.Common.Harp
{
    public enum BattleSide
    {
        Left = 0,
        Right = 1
    }
}
