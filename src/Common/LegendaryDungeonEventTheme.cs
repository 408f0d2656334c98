namespace TorleLix.Common;

/// <summary>
/// Theme of the legendary dungeon event; themes without a name here are logged as Unknown.
/// </summary>
public enum LegendaryDungeonEventTheme
{
    Unknown = 0
}
