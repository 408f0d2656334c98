/*
 * What expeditions aim for; Heroism is 0 and so the default.
 */
namespace TorleLix.Common;

public enum ExpeditionStrategy
{
    Heroism,
    Gold
}
