namespace TorleLix.Common;

/// <summary>Guild buildings members donate to, in the order of the price list.</summary>
public enum GuildBuildingType
{
    Treasure, Instructor, GuildPet
}
