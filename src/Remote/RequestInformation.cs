/*
 * Holds per-request context in static properties whose backing fields are ThreadStatic, so each
 * thread sees its own values. RemoteExecutor's constructor and CheckAuthentication fill them, and
 * code on the same request thread reads them.
 */
using TorleLix.Common;

namespace TorleLix.Remote;

public static class RequestInformation
{
    /// <summary>
    ///     Accounts the user has access to
    /// </summary>
    [field: ThreadStatic]
    public static Account[] AccessibleAccounts { get; set; }

    /// <summary>
    ///     Is this Admin login
    /// </summary>
    [field: ThreadStatic]
    public static bool AdminLogin { get; set; }

    /// <summary>
    /// Url is the path without the query string; RawUrl holds the full request URI.
    /// </summary>
    [field: ThreadStatic] public static string Url { get; set; }

    [field: ThreadStatic] public static string RawUrl { get; set; }

    [field: ThreadStatic] public static string Request { get; set; }

    [field: ThreadStatic]
    public static HttpMethod Method { get; set; }

    [field: ThreadStatic] public static Dictionary<string, string> Parameter { get; set; }

    [field: ThreadStatic]
    public static Dictionary<string, string> Headers { get; set; }

    [field: ThreadStatic] public static string Username { get; set; }
}
