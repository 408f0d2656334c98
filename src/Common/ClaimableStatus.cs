namespace TorleLix.Common;

/// <summary>State of a reward mail; the server sends "0" unread, "1" read, "2" claimed.</summary>
public enum ClaimableStatus
{
    Unread,
    Read,
    Claimed
}
