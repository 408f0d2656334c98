/*
 * Size of a projectile offer: the small one or the large one.
 */
namespace TorleLix.Common;

public enum ProjectileOfferQuantity
{
    Small,
    Large
}
