/*
 * Answers feature questions from the OS platform and version that Environment reports, and from
 * whether a Mono runtime type can be found. Each property is worked out again on every read, with
 * nothing cached. Non-Windows platforms count as recent and HTTPS-capable, but get neither
 * jumplists nor HTTPS for SF servers.
 */
using System;

namespace TorleLix.Utilities;

public static class Platform
{
    public static bool GdiPlusSupport => Environment.OSVersion.Platform == PlatformID.Win32NT;

    /// <summary>
    /// Type.GetType gives null when the named type is not loaded, so this is true only under Mono.
    /// </summary>
    public static bool RunningOnMono => Type.GetType("Mono.Runtime") != null;

    public static bool ApplicationSkinSupport => !RunningOnMono;

    public static bool TextToSpeechSupport => !RunningOnMono;

    public static bool RecentPlatform
    {
        get
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var os = Environment.OSVersion;
                // Trace: Windows 6.0 gives false, 6.1 and any major above 6 give true.
                if (os.Version.Major == 6)
                {
                    return os.Version.Minor > 0; // at least version 6.1 (Windows 7)
                }
                else if (os.Version.Major > 6)
                {
                    return true;
                }
                return false; // XP, 5.x
            }
            return true;
        }
    }

    public static bool JumplistSupport
    {
        get
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var os = Environment.OSVersion;
                if (os.Version.Major == 6)
                {
                    return os.Version.Minor > 0; // at least version 6.1 (Windows 7)
                }
                else if (os.Version.Major > 6)
                {
                    return true;
                }
            }
            // Unlike RecentPlatform, every non-Windows platform gives false here.
            return false;
        }
    }

    // on XP we can't use https api requests
    public static bool HttpsSupport
    {
        get
        {
            // On Windows, major 6 and up qualifies, so 6.0 passes here although RecentPlatform
            // rejects it.
            return Environment.OSVersion.Platform != PlatformID.Win32NT
                   || Environment.OSVersion.Version.Major >= 6;
        }
    }

    public static bool HttpsSupportForSFServers
    {
        get
        {
            // The reverse default of HttpsSupport: every non-Windows platform gives false.
            return Environment.OSVersion.Platform == PlatformID.Win32NT
                && Environment.OSVersion.Version.Major >= 6;
        }
    }
}
