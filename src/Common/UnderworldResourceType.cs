/*
 * A [Flags] enum whose values combine bitwise: Souls | Gold is 3.
 */
namespace TorleLix.Common;

[Flags]
public enum UnderworldResourceType
{
    None = 0,
    Souls = 1,
    Gold = 2,
    ALU = 4
}
