/*
 * Turns a quest selection mode into its localized display text.
 */
namespace TorleLix.Common;

public static class QuestSelectionModeExtensions
{
    public static string ToLocalizedString(this QuestSelectionMode mode)
    {
        // This switch has no discard arm, so an unlisted value throws SwitchExpressionException.
        return mode switch
        {
            QuestSelectionMode.None => Properties.Resources.None,
            QuestSelectionMode.Gold => Properties.Resources.Gold,
            QuestSelectionMode.XP => Properties.Resources.XP,
            QuestSelectionMode.Time => Properties.Resources.Time,
            QuestSelectionMode.Smart => Properties.Resources.Smart
        };
    }
}
