/*
 * The two blacksmith resources, numbered 0 and 1 in declaration order.
 */
namespace TorleLix.Common;

public enum BlacksmithItemType
{
    Arcane,
    Metal
}
