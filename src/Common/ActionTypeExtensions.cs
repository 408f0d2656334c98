/*
 * Maps an action type to its localized display text from the resources. Any unlisted value gets
 * the none text.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public static class ActionTypeExtensions
{
    public static string ToString(this ActionType value) => value switch
    {
        ActionType.Quest => Resources.ActionTypeQuest,
        ActionType.Work => Resources.ActionTypeWork,
        ActionType.Expedition => Resources.ActionTypeExpedition,
        _ => Resources.ActionTypeNone
    };
}
