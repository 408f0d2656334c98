namespace TorleLix.Common;

/// <summary>
/// Pet item won on the wheel, by its code: the five fruits in the order of the pet classes.
/// </summary>
public enum PetItemType
{
    None = 0,
    ShadowFruit = 1,
    LightFruit = 2,
    EarthFruit = 3,
    FireFruit = 4,
    WaterFruit = 5
}
