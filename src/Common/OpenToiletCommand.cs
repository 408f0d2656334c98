namespace TorleLix.Common;

/// <summary>
/// Opens the toilet and gets the currently built up money/points.
/// </summary>
public sealed record OpenToiletCommand() : Command("PlayerToilettOpenWithKey", "");
