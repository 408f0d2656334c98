/*
 * Returns the user agent last saved in application settings as the default.
 */
namespace TorleLix.Common;

public class UserAgents
{
    public static string GetDefaultUserAgent()
    {
        return TorleLix.Properties.Settings.Default.LastUserAgent;
    }
}
