/*
 * Holds one expedition offer: its target thing, AluSec value, two quest locations and a special.
 */
namespace TorleLix.Common;

public sealed class AvailableExpedition
{
    public ExpeditionThing Target { get; set; }
    public int AluSec { get; set; }
    public QuestLocation Location1 { get; set; }
    public QuestLocation Location2 { get; set; }
    public ExpeditionSpecial Special { get; set; }
}
