/*
 * Blacksmith actions numbered from 1, so the default value 0 names no member.
 */
namespace TorleLix.Common;

public enum BlacksmithCommandType
{
    Disenchant = 1,
    WithMetalAndArcane = 2,
    WithMushrooms = 3
}
