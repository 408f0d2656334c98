/*
 * Outcome of buying a mount; None, the default, means no error.
 */
namespace TorleLix.Common;

public enum BuyMountError
{
    None,
    NotEnoughMushrooms,
    NotEnoughGold,
    Other
}
