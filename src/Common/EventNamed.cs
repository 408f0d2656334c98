namespace TorleLix.Common;

/// <summary>The named event of the account; values are the server's event numbers.</summary>
public enum EventNamed
{
    Unknown = -1,
    None = 0,
    Oktoberfest = 1
}
