namespace TorleLix.Common;

/// <summary>
/// The parts of the world boss tower a catapult can aim at, by their server number.
/// </summary>
public enum WorldBossTowerSegment
{
    Segment1 = 1,
    Segment2 = 2,
    Segment3 = 3
}
