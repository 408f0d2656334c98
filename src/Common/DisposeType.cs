namespace TorleLix.Common;

/// <summary>
/// Where an item leaves the bag.
/// </summary>
public enum DisposeType
{
    Shop,
    Witch,
    Toilet,
    BlackSmith
}
