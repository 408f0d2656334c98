namespace TorleLix.Common;

/// <summary>What pays for skipping a quest or an expedition wait.</summary>
public enum SkipType
{
    None = 0,
    Mushroom = 1,
    Glass = 2
}
