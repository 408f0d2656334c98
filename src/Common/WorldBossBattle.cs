namespace TorleLix.Common;

/// <summary>
/// The tower fight: its weak point and the health of each segment.
/// </summary>
public sealed class WorldBossBattle
{
    public WorldBossTowerSegment? WeakPoint { get; set; }
    public bool WeakPointHit { get; set; }
    public Dictionary<WorldBossTowerSegment, (long RemainingHealth, long MaxHealth)> Segments { get; set; } = [];
}
