namespace TorleLix.Common;

/// <summary>
/// Which items the blacksmith dismantles first; Cheapest is the default.
/// </summary>
public enum DismantlePriority
{
    Cheapest,
    ArcaneShards
}
