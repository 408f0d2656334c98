namespace TorleLix.Common;

/// <summary>
/// Groups of <see cref="DungeonType"/>. The light progress value lists the dungeons from
/// Desecrated_Catacombs to Twister in enum order, the shadow value the Shadow_ dungeons in enum
/// order; the class value has no dungeon of its own here.
/// </summary>
public static class DungeonTypeExtensions
{
    private static readonly DungeonType[] PetDungeons =
        [DungeonType.Pet_Shadow, DungeonType.Pet_Light, DungeonType.Pet_Earth, DungeonType.Pet_Fire, DungeonType.Pet_Water];

    private static readonly PetClass[] PetClasses = [PetClass.Shadow, PetClass.Light, PetClass.Earth, PetClass.Fire, PetClass.Water];

    public static bool IsPetDungeon(this DungeonType type) => PetDungeons.Contains(type);

    public static bool IsClassDungeon(this DungeonType type) => type.GetSideType() == DungeonSideType.Class;

    public static DungeonSideType GetSideType(this DungeonType type) => type switch
    {
        >= DungeonType.Desecrated_Catacombs and <= DungeonType.Twister => DungeonSideType.Light,
        >= DungeonType.Shadow_Desecrated_Catacombs and <= DungeonType.Shadow_The_13th_Floor => DungeonSideType.Shadow,
        _ => DungeonSideType.None
    };

    /// <summary>The dungeon at a position of a progress value, or None past the end.</summary>
    public static DungeonType FromProgressIndex(int idx, DungeonSideType side)
    {
        var first = side switch
        {
            DungeonSideType.Light => DungeonType.Desecrated_Catacombs,
            DungeonSideType.Shadow => DungeonType.Shadow_Desecrated_Catacombs,
            _ => DungeonType.None
        };
        var type = first + idx;
        return first != DungeonType.None && idx >= 0 && type.GetSideType() == side ? type : DungeonType.None;
    }

    public static PetClass GetPetClass(this DungeonType type)
        => Array.IndexOf(PetDungeons, type) is var i and >= 0 ? PetClasses[i] : PetClass.None;

    public static DungeonType GetDungeonType(this PetClass petClass)
        => Array.IndexOf(PetClasses, petClass) is var i and >= 0 ? PetDungeons[i] : DungeonType.None;
}
