namespace TorleLix.Common;

/// <summary>
/// Finishes the running upgrade of a fortress building.
/// </summary>
public sealed record class FortressBuildFinishCommand(FortressBuildingType BType, int WithMush) : Command(nameof(FortressBuildFinishCommand), (int)BType + 1, WithMush);
