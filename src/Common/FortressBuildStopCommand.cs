#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace TorleLix.Common;

/// <summary>
/// Command used to stop building a Fortress building.
/// </summary>
/// <param name="BType">The building type to stop.</param>
public sealed record class FortressBuildStopCommand(FortressBuildingType BType) : Command(nameof(FortressBuildStopCommand), (int)BType + 1) { }
