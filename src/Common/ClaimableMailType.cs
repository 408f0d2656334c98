namespace TorleLix.Common;

/// <summary>Kind of a reward mail; the server sends "10" coupon, "11" delivery, "12" drop, others generic.</summary>
public enum ClaimableMailType
{
    GenericDelivery,
    Coupon,
    SupermanDelivery,
    TwitchDrop
}
