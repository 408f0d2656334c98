/*
 * Maps each quest location value to its display text from the application's localized resources,
 * so UI code can show a location without knowing the resource keys. The mapping is one switch
 * expression with no state, so it can be called from anywhere.
 */
namespace TorleLix.Common;

public static class QuestLocationExtensions
{
    /// <summary>
    /// Extension method, so callers write location.ToLocalizedString(). Every named location has
    /// its own resource entry with the QuestLocation prefix, while None reuses the shared None
    /// text.
    /// </summary>
    public static string ToLocalizedString(this QuestLocation location)
    {
        // Any value outside the listed names, such as an integer cast to the enum, reaches the
        // discard arm and yields the Unknown text instead of throwing.
        return location switch
        {
            QuestLocation.None => Properties.Resources.None,
            QuestLocation.SprawlingJungle => Properties.Resources.QuestLocationSprawlingJungle,
            QuestLocation.SkullIsland => Properties.Resources.QuestLocationSkullIsland,
            QuestLocation.EvernightForest => Properties.Resources.QuestLocationEvernightForest,
            QuestLocation.StumbleSteppe => Properties.Resources.QuestLocationStumbleSteppe,
            QuestLocation.ShadowrockMountain => Properties.Resources.QuestLocationShadowrockMountain,
            QuestLocation.SplitCanyon => Properties.Resources.QuestLocationSplitCanyon,
            QuestLocation.BlackWaterSwamp => Properties.Resources.QuestLocationBlackWaterSwamp,
            QuestLocation.FloodedCaldwell => Properties.Resources.QuestLocationFloodedCaldwell,
            QuestLocation.TuskMountain => Properties.Resources.QuestLocationTuskMountain,
            QuestLocation.MoldyForest => Properties.Resources.QuestLocationMoldyForest,
            QuestLocation.Nevermoor => Properties.Resources.QuestLocationNevermoor,
            QuestLocation.BustedLands => Properties.Resources.QuestLocationBustedLands,
            QuestLocation.Erogenion => Properties.Resources.QuestLocationErogenion,
            QuestLocation.Magmaron => Properties.Resources.QuestLocationMagmaron,
            QuestLocation.SunburnDesert => Properties.Resources.QuestLocationSunburnDesert,
            QuestLocation.Gnarogrim => Properties.Resources.QuestLocationGnarogrim,
            QuestLocation.Northrunt => Properties.Resources.QuestLocationNorthrunt,
            QuestLocation.BlackForest => Properties.Resources.QuestLocationBlackForest,
            QuestLocation.Maerwynn => Properties.Resources.QuestLocationMaerwynn,
            QuestLocation.PlainsOfOzKorr => Properties.Resources.QuestLocationPlainsOfOzKorr,
            QuestLocation.RottenLands => Properties.Resources.QuestLocationRottenLands,
            _ => Properties.Resources.Unknown
        };
    }
}
