namespace TorleLix.Common;

/// <summary>
/// Metal and arcane that a blacksmith action costs or gives.
/// </summary>
public readonly record struct BlacksmithPayment(long Metal, long Arcane);
