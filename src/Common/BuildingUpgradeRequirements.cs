namespace TorleLix.Common;

/// <summary>The first reason why a building can't be upgraded now, or None.</summary>
public enum BuildingUpgradeRequirements
{
    None, BuildingIsMaxLevel, BuildDependenciesNotMet, AnotherBuildInProgress, ResourceStoresNotBigEnough,
    ResourcesMissing, GoldMissing
}
