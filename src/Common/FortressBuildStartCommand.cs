#pragma warning disable IDE0130 // Namespace does not match folder structure

namespace TorleLix.Common;

/// <summary>
/// Command used to build or upgrade a Fortress building.
/// </summary>
/// <param name="BType">The building type to construct.</param>
/// <param name="WithMush">Whether or not to use a shroom to build (AstralWall only).</param>
public sealed record class FortressBuildStartCommand(FortressBuildingType BType, int WithMush) : Command(nameof(FortressBuildStartCommand), (int)BType + 1, WithMush) { }
