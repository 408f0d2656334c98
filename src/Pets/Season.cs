/*
 * Six values counted from 0; None, first, is the default season.
 */
namespace TorleLix.Pets;

public enum Season
{
    None, Spring, Summer, Autumn, Winter, ChristmasDecember
}
