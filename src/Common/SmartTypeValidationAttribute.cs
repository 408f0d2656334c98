/*
 * Validates a setting made of two comma-separated quest selection modes, a primary and a
 * secondary. It also supplies the setting's default, validation name and allowed values.
 */
namespace TorleLix.Common;

public class SmartTypeValidationAttribute : BaseValidationAttribute
{
    public override string DefaultValue
        => $"{QuestSelectionMode.XP},{QuestSelectionMode.Time}";

    public override string ValidationName => "SmartTypeArray";

    public override Dictionary<string, object> ValidationRestrictions
        => new()
           {
               {
                   VALUE_LIST, new[]
                               {
                                   nameof(QuestSelectionMode.Gold),
                                   nameof(QuestSelectionMode.Time),
                                   nameof(QuestSelectionMode.XP),
                               }
               },
               { Format, "<primary>,<secondary>" }
           };

    /// <summary>
    /// Accepts only exactly two entries that parse as QuestSelectionMode, are neither None nor
    /// Smart, and differ. For example "XP,Time" passes, while "XP,XP" and "XP" fail.
    /// </summary>
    public override bool Validate(string value)
    {
        var smartTypes = value.Split(',');

        if (smartTypes.Length != 2)
            return false;

        // Enum.TryParse is case-sensitive here and also accepts numeric strings.
        if (!Enum.TryParse<QuestSelectionMode>(smartTypes[0], out var primary))
            return false;

        if (!Enum.TryParse<QuestSelectionMode>(smartTypes[1], out var secondary))
            return false;

        // Neither may be None or Smart
        if (primary == QuestSelectionMode.None || primary == QuestSelectionMode.Smart)
            return false;

        if (secondary == QuestSelectionMode.None || secondary == QuestSelectionMode.Smart)
            return false;

        // Equal modes are rejected, so the alternate is always a different mode from the primary.
        return primary != secondary;
    }
}
