namespace TorleLix.Remote;

/// <summary>
/// The HTTP verbs the remote API knows; RemoteAccess combines them as flags.
/// </summary>
[Flags]
public enum HttpMethod
{
    NONE = 0,
    GET = 1,
    POST = 2,
    PUT = 4,
    DELETE = 8,
    OPTIONS = 16
}
