namespace TorleLix.Common;

/// <summary>
/// Stops the gem mine
/// </summary>
public sealed record FortressGemStoneStopCommand() : Command("FortressGemstoneStop","0");
