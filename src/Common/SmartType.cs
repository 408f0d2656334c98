namespace TorleLix.Common;

/// <summary>
///     Primary and alternate quest selection modes for smart-quest account settings.
/// </summary>
public sealed record SmartType(QuestSelectionMode First,
                               QuestSelectionMode Alternate)
{
}
