/*
 * Immutable value that pairs a portrait part with its asset and resource strings.
 */
namespace TorleLix.Common;

public readonly record struct PortraitLayer(PortraitPart Part, string Asset, string Resource);
