/*
 * Preferred expedition length; None, the default, states no preference.
 */
namespace TorleLix.Common;

public enum ExpeditionLengthPreference
{
    None,
    Short,
    Long
}
