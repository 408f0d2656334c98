namespace TorleLix.Common;

/// <summary>
/// The server's race id.
/// </summary>
public enum RaceType
{
    Human = 1,
    Elf = 2,
    Dwarf = 3,
    Gnome = 4,
    Orc = 5,
    Dark_Elf = 6,
    Goblin = 7,
    Demon = 8
}
