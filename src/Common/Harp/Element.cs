/*
 * Lists three elements, numbered zero through two.
 */
namespace TorleLix.Common.Harp
{
    public enum Element
    {
        Fire = 0,
        Cold = 1,
        Lightning = 2
    }
}
