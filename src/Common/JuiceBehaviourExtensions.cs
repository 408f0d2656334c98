/*
 * Maps each JuiceBehaviour value to its display text from the localized resources, so juice
 * settings can be shown as readable labels.
 */
using TorleLix.Properties;

namespace TorleLix.Common;

public static class JuiceBehaviourExtensions
{
    public static string ToLocalizedString(this JuiceBehaviour value) => value switch
    {
        JuiceBehaviour.UseOrSell => Resources.JuiceStrategyUseSell,
        JuiceBehaviour.UseOrStore => Resources.JuiceStrategyUseStore,
        JuiceBehaviour.AlwaysSell => Resources.JuiceStrategySell,
        JuiceBehaviour.AlwaysStore => Resources.JuiceStrategyStore,
    };
}
