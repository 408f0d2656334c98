/*
 * Ranks three quality levels, Bad, Medium and Good, from zero.
 */
namespace TorleLix.Common.Harp
{
    internal enum HarpQuality
    {
        Bad = 0,
        Medium = 1,
        Good = 2
    }
}
