namespace TorleLix.Common;

/// <summary>
/// The server kind from the server list ("t"); 0 and a missing value are Normal.
/// </summary>
public enum ServerType
{
    Normal,
}
