namespace TorleLix.Common;

/// <summary>
/// The rune of an item and its value.
/// </summary>
public sealed record Rune(RuneType RuneType, int Value);
