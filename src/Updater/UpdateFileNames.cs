/*
 * Builds and parses the file names of released binaries and of their update copies.
 * OriginalBinaryName picks the released name from the OS, the process architecture and the GUI or
 * console choice. UpdateFileName puts "update" and a version number in front of such a name, and
 * BaseBinaryName and VersionFromFileName take that prefix apart again. All members are static and
 * keep no state.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using TorleLix.Properties;

namespace TorleLix.Updater;

public static partial class UpdateFileNames
{
    public static string OriginalBinaryName(bool isGui)
    {
        var RunningArch = RuntimeInformation.ProcessArchitecture;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // On Windows, architectures other than those tested here, such as Arm64, match no
            // branch and reach the exception at the end.
            if (isGui)
            {
                if (RunningArch is Architecture.X64)
                    return "TorleLix_x64.exe";
                if (RunningArch is Architecture.X86)
                    return "TorleLix_x86.exe";
            }
            else
            {
                // This tests the OS rather than the process, so a 32-bit console process on 64-bit
                // Windows still gets the x64 name.
                if (Environment.Is64BitOperatingSystem)
                    return "TorleLix_Konsole_x64.exe";

                if (RunningArch is Architecture.X86)
                    return "TorleLix_Konsole_x86.exe";
            }
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            if (RunningArch is Architecture.X64)
                return "TorleLix_Konsole_Linux_x64";

            if (RunningArch is Architecture.Arm)
                return "TorleLix_Konsole_Linux_ARM";

            if (RunningArch is Architecture.Arm64)
                return "TorleLix_Konsole_Linux_ARM64";
        }

        // macOS gets this console name whatever the architecture or isGui.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return "TorleLix_Konsole_OSX_x64";

        throw new NotSupportedException(Resources.UnsupportedPlatform);
    }

    public static string BaseBinaryName(string path)
    {
        var fileName = Path.GetFileName(path);
        // Strips the update prefix. "update42.TorleLix_x64.exe" becomes "TorleLix_x64.exe". The digits
        // may be absent.
        return UpdatePrefixPattern().Replace(fileName, "");
    }

    /// <summary>
    /// Inverse of UpdateFileName: "update42.TorleLix_x64.exe" gives 42. Any name not in that form
    /// gives -1.
    /// </summary>
    public static int VersionFromFileName(string name)
    {
        // Trace: "update42.TorleLix_x64.exe" splits into "update42", "TorleLix_x64" and "exe".
        // Splitting "update42" on "update" gives "" and "42", which parses to 42. "update.x"
        // leaves "" to parse and gives -1. "updateupdate1.x" yields three parts and gives -1.
        string[] split = name.Split(".");

        if (split.Length < 2 || !split[0].StartsWith("update"))
            return -1;

        string[] numSplit = split[0].Split("update");

        if (numSplit.Length != 2)
            return -1;

        if (!int.TryParse(numSplit[1], out int num))
            return -1;

        return num;
    }

    public static string UpdateFileName(int version, string baseBinaryName)
    {
        return $"update{version}.{baseBinaryName}";
    }

    /// <summary>
    /// Anchored at the start and needing the dot, so only a leading "update", optional digits and
    /// "." are removed.
    /// </summary>
    [GeneratedRegex(@"^update\d*\.")]
    private static partial Regex UpdatePrefixPattern();
}
