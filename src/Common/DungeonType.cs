namespace TorleLix.Common;

/// <summary>
/// Dungeons and portals. The names are also the section names of the dungeon resource and the
/// resource keys of their display names. <see cref="DungeonTypeExtensions"/> maps the progress
/// positions of the server onto them.
/// </summary>
public enum DungeonType
{
    None,
    Desecrated_Catacombs,
    Mines_of_Gloria,
    Ruins_of_Gnark,
    Cutthroat_Grotto,
    Emerald_Scale_Altar,
    Toxic_Tree,
    Magma_Stream,
    Frost_Blood_Temple,
    Pyramids_of_Madness,
    Black_Skull_Fortress,
    Circus_of_Horror,
    Hell,
    The_13th_Floor,
    Osteros,
    Tavern_of_the_Dark_Doppelgangers,
    Tower,
    Twister,
    Shadow_Desecrated_Catacombs,
    Shadow_Mines_of_Gloria,
    Shadow_Ruins_of_Gnark,
    Shadow_Cutthroat_Grotto,
    Shadow_Emerald_Scale_Altar,
    Shadow_Toxic_Tree,
    Shadow_Magma_Stream,
    Shadow_Frost_Blood_Temple,
    Shadow_Pyramids_of_Madness,
    Shadow_Black_Skull_Fortress,
    Shadow_Circus_of_Horror,
    Shadow_Hell,
    Shadow_The_13th_Floor,
    Portal,
    Aberrations,
    Pet_Shadow,
    Pet_Light,
    Pet_Earth,
    Pet_Fire,
    Pet_Water
}
