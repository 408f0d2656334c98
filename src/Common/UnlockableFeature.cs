/*
 * Immutable record pairing a feature type with a sub-type number, compared by both values.
 */
namespace TorleLix.Common;

public sealed record UnlockableFeature(UnlockableFeatureType Type, int SubType);
