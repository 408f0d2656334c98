/*
 * Wraps a PreferMode value together with its localized name, so lists and combo boxes that call
 * ToString show the readable text.
 */
using System;

namespace TorleLix.Common;

public class QuestPreferMode : BaseClass
{
    public QuestPreferMode(PreferMode prefMode) : base("QuestPreferMode")
    {
        PrefMode = prefMode;
        // Unlisted values fall back to the MissingPet resource text.
        Name = prefMode switch
        {
            PreferMode.MonsterforSA => Properties.Resources.PrefModeMonsterSA,
            PreferMode.BetterItem => Properties.Resources.PrefModeBetterItem,
            PreferMode.EpicItem => Properties.Resources.PrefModeEpicItem,
            PreferMode.Normal => Properties.Resources.PrefModeNormal,
            PreferMode.PlayEvents => Properties.Resources.PrefModeEvents,
            PreferMode.KeysAndShards => Properties.Resources.PrefModeKeysShards,
            PreferMode.ItemForWitch => Properties.Resources.PrefModeItemForWitch,
            PreferMode.RedQuests => Properties.Resources.RedQuests,
            _ => Properties.Resources.MissingPet
        };
    }

    /// <summary>
    /// Enum.Parse throws on null or on a name the enum does not define, but a numeric string parses
    /// even when no member has that value.
    /// </summary>
    public QuestPreferMode(string value) : this(Enum.Parse<PreferMode>(value))
    {
    }

    public PreferMode PrefMode { get; }
    public string Name { get; }

    public override string ToString()
    {
        return Name;
    }
}
