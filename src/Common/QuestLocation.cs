/*
 * Codes 1 to 21 run without gaps. Quest.QuestLocation holds one of them, and Pet.RequirementsMet
 * checks a quest's location against what a pet needs.
 */
namespace TorleLix.Common;

/// <summary>Quest and expedition locations by their server code.</summary>
public enum QuestLocation
{
    /// <summary>
    /// Zero, the enum's default value, stands for no location.
    /// </summary>
    None = 0,
    SprawlingJungle = 1,
    SkullIsland = 2,
    EvernightForest = 3,
    StumbleSteppe = 4,
    ShadowrockMountain = 5,
    SplitCanyon = 6,
    BlackWaterSwamp = 7,
    FloodedCaldwell = 8,
    TuskMountain = 9,
    MoldyForest = 10,
    Nevermoor = 11,
    BustedLands = 12,
    Erogenion = 13,
    Magmaron = 14,
    SunburnDesert = 15,
    Gnarogrim = 16,
    Northrunt = 17,
    BlackForest = 18,
    Maerwynn = 19,
    PlainsOfOzKorr = 20,
    RottenLands = 21
}
