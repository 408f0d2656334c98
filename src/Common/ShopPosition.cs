namespace TorleLix.Common;

/// <summary>
/// A zero-based slot of a shop's offer.
/// </summary>
public readonly record struct ShopPosition(int RawIndex);
