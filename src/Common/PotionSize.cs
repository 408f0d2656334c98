namespace TorleLix.Common;

public enum PotionSize
{
    None = 0,
    Small = 1,
    Medium = 2,
    Large = 3
}

public static class PotionSizeExtensions
{
    /// <summary>
    /// The attribute bonus of a potion of this size as a fraction, e.g. 0.1 for 10 %.
    /// </summary>
    public static double Effect(this PotionSize size) => size switch
    {
        PotionSize.Small => 0.1,
        PotionSize.Medium => 0.15,
        PotionSize.Large => 0.25,
        _ => 0
    };
}
