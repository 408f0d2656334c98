namespace TorleLix.Common;

/// <summary>
/// What pays for a spin of the wheel of fortune; the spin command maps it to the server code.
/// </summary>
public enum FortunePaymentType
{
    FreeTurn,
    LuckyCoins,
    Mushrooms
}
