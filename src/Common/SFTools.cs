using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace TorleLix.Common;

/// <summary>
/// Helpers for the game server's data: '/'-separated lists, unix times, escaped texts, hashes and
/// requests that look like a browser's.
/// </summary>
public static class SFTools
{
    /// <summary>
    /// The escapes of server texts, defined here once (the stand-in server writes the same):
    /// "$s" is '/', "$a" is '&amp;', "$b" a line break and "$d" a '$'.
    /// </summary>
    public static readonly (string Escape, string Text)[] TextEscapes =
        [("$s", "/"), ("$a", "&"), ("$b", "\n"), ("$d", "$")];

    public static List<string> MakeList(this string data) => data.Split('/').ToList();

    /// <summary>Entries that are no number become 0, so a trailing '/' adds a 0.</summary>
    public static long[] MakeLongList(string data) => data.Split('/').Select(s => ConvertToInt64(s)).ToArray();

    public static int[] MakeIntList(this string data) => data.Split('/').Select(s => ConvertToInt32(s)).ToArray();

    /// <summary>Text that is no number gives defaultValue, or throws with throwOnError.</summary>
    public static long ConvertToInt64(this string value, long defaultValue = 0, bool throwOnError = false)
    {
        if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
            return result;
        return throwOnError ? throw new FormatException($"'{value}' is no number") : defaultValue;
    }

    public static int ConvertToInt32(this string value, int defaultValue = 0, bool throwOnError = false)
        => (int)ConvertToInt64(value, defaultValue, throwOnError);

    /// <summary>The lower 16 bits of a value; the upper bits carry other data.</summary>
    public static int LowerBits(string value) => (int)(ConvertToInt64(value) & 0xFFFF);

    public static string GetSFDecString(this string text)
    {
        foreach (var (escape, plain) in TextEscapes)
        {
            text = text.Replace(escape, plain);
        }
        return text;
    }

    /// <summary>Lower-case hex of the SHA-1 of the UTF-8 text.</summary>
    public static string GetSHA1(string text) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));

    public static DateTime TimeReturnUnix2DateUtc(long unixSeconds) => DateTime.UnixEpoch.AddSeconds(unixSeconds);

    /// <summary>The date is taken as UTC whatever its Kind.</summary>
    public static long TimeReturnDateUtcToUnix(DateTime date) => (long)(date - DateTime.UnixEpoch).TotalSeconds;

    public static DateTime RoundUpToSeconds(DateTime date)
        => new(date.Ticks + (TimeSpan.TicksPerSecond - date.Ticks % TimeSpan.TicksPerSecond) % TimeSpan.TicksPerSecond, date.Kind);

    /// <summary>Seconds as minutes: "m:ss" with seconds, else minutes with one decimal.</summary>
    public static string sectomin(long seconds, bool withSeconds)
        => withSeconds ? $"{seconds / 60}:{seconds % 60:00}" : (seconds / 60.0).ToString("0.#");

    public static void SleepRandom(int idxMin, int idxMax) => Thread.Sleep(Random.Shared.Next(idxMin, idxMax + 1));

    public static void SleepRandomSeconds(int minSec, int maxSec) => SleepRandom(minSec * 1000, maxSec * 1000);

    public static HttpRequestMessage NewBrowserRequest(HttpMethod method, string url) => NewBrowserRequest(method, new Uri(url));

    /// <summary>A request carrying the user agent of the settings.</summary>
    public static HttpRequestMessage NewBrowserRequest(HttpMethod method, Uri url)
    {
        var request = new HttpRequestMessage(method, url);
        var userAgent = GlobalSettings.Settings.UserAgent;
        if (!string.IsNullOrEmpty(userAgent))
        {
            request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
        }
        return request;
    }
}
