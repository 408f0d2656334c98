using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text;

namespace TorleLix.Common
{
    public static class Extensions
    {
        private static readonly ResourceManager rm = TorleLix.Properties.Resources.ResourceManager;
        /// <summary>
        /// True for any text that double.TryParse accepts under the current culture, so signs,
        /// decimals and exponents such as "-1e5" also count.
        /// </summary>
        public static bool IsDigit(this string strtc) => double.TryParse(strtc, out _);

        /// <summary>
        /// Reads a property of a JSON object, with a fallback. Only int, long, double, string,
        /// JsonArray and enums are supported; any other T throws NotSupportedException. A missing
        /// key or a wrong kind yields missingDefault, except string, which yields "", and
        /// JsonArray, which yields a new empty array.
        /// </summary>
        public static T Get<T>(this JsonNode node, string name, T missingDefault = default)
        {
            // node must be an object. For scalar T the property must be a JSON value, because
            // AsValue throws on an object or array.
            var val = node[name];

            if (typeof(T) == typeof(int))
            {
                // The value is read as double so that fractional numbers still parse.
                // Convert.ChangeType then rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                // A value outside the int range throws OverflowException.
                if (val == null || !val.AsValue().TryGetValue(out double temp))
                    return missingDefault;
                return (T)Convert.ChangeType(temp, typeof(T));
            }
            else if (typeof(T) == typeof(long) || typeof(T) == typeof(double))
            {
                if (val == null || !val.AsValue().TryGetValue<T>(out var temp))
                    return missingDefault;
                return temp;
            }
            else if (typeof(T) == typeof(string))
            {
                if (val == null || !val.AsValue().TryGetValue(out string temp))
                    return (T)Convert.ChangeType("", typeof(T));
                return (T)(object)temp;
            }
            else if (typeof(T) == typeof(JsonArray))
            {
                if (val == null || val.GetValueKind() != JsonValueKind.Array)
                    return (T)Convert.ChangeType(new JsonArray(), typeof(T));
                var array = val.AsArray();
                return (T)Convert.ChangeType(array, typeof(T));
            }
            else if (typeof(T).IsEnum)
            {
                string s = "";
                // Enums must arrive as JSON strings holding a member name or a numeric string. A
                // JSON number or an unknown name gives missingDefault.
                if (val != null && val.AsValue().TryGetValue(out string st))
                    s = st;
                return (T)Convert.ChangeType(Enum.TryParse(typeof(T), s, out var obj) ? obj : missingDefault, typeof(T));
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Yields every defined member whose bits are all set in input. A zero-valued member always
        /// matches, because HasFlag(0) is true.
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum input)
        {
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if (input.HasFlag(value))
                    yield return value;
        }
        /// <summary>
        /// input must be of enum type TEnum, otherwise HasFlag throws ArgumentException.
        /// </summary>
        public static IEnumerable<TEnum> GetFlags<TEnum>(this Enum input)
            where TEnum : struct, Enum
        {
            foreach (TEnum value in Enum.GetValues<TEnum>())
                if (input.HasFlag(value))
                    yield return value;
        }

        /// <summary>
        /// The Unix epoch marks an unset time. Only that exact instant counts as unset, whatever
        /// its Kind.
        /// </summary>
        public static bool IsSet(this DateTime dt) => dt != new DateTime(1970, 1, 1);

        /// <summary>
        /// Inclusive time-of-day range that may wrap past midnight. With 22:00 to 06:00, 23:00 and
        /// 05:00 are inside, 12:00 is not, and both bounds are inside. Equal bounds return
        /// TrueIfEqual for any check.
        /// </summary>
        public static bool isTimeBetween(this TimeSpan check, TimeSpan start, TimeSpan end, bool TrueIfEqual = false)
        {
            if (start < end)
                return start <= check && check <= end;
            else if (start == end)
                return TrueIfEqual;
            else
                // switched arguments because we are asking the opposite
                return !(end < check && check < start);
        }

        /// <summary>
        /// Drops days and fractional seconds, so 1.02:03:04.5 becomes 02:03:04.
        /// </summary>
        public static TimeSpan AsTime(this TimeSpan ts) => new(ts.Hours, ts.Minutes, ts.Seconds);

        /// <summary>
        /// A null enumeration gives "". Null elements are joined as empty text.
        /// </summary>
        public static string Join<T>(this IEnumerable<T> enumeration, char separator)
            => enumeration == null ? "" : string.Join(separator.ToString(), enumeration);

        /// <summary>
        /// Keeps the first maxLength UTF-16 units. A negative maxLength throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string Truncated(this string s, int maxLength) => s.Length <= maxLength ? s : s[..maxLength];

        /// <summary>This function does nothing else than this statement: return resourceManager.GetString(value.ToString()) ?? value.ToString();</summary>
        /// <param name="value">The value to get the translation for.</param>
        /// <returns>The translation of the value as <see cref="string">string</see>.</returns>
        public static string ToLocalizedString(this Enum value) => rm.GetString(value.ToString()) ?? value.ToString();

        /// <summary>
        /// Strips the tier suffix to find the shared "Raid" + base-name key, then appends the tier
        /// in brackets. "_III" is removed and tested before "_II" because "_II" is a prefix of it;
        /// the other order would turn X_III into XI. Unlike the other overloads there is no
        /// fallback, so a missing key returns null, or only the tier text.
        /// </summary>
        public static string ToLocalizedString(this GuildRaidType rt)
        {
            string result = rm.GetString("Raid" + rt.ToString().Replace("_III", "").Replace("_II", ""))!;
            if (rt.ToString().Contains("_III"))
                result += " (III)";
            else if (rt.ToString().Contains("_II"))
                result += " (II)";

            return result;
        }
        public static string ToLocalizedString(this LogWeight l)
            => rm.GetString(l.ToString()) ?? l.ToString();
        public static string ToLocalizedString(this LogSource l)
            => rm.GetString(l.ToString()) ?? l.ToString();

        /// <summary>
        /// Swaps the two entries instead of shifting the ones between them, so moving 0 to 2 in [a,
        /// b, c] gives [c, b, a].
        /// </summary>
        public static void Move(this IList list, int oldIndex, int newIndex) =>
            (list[oldIndex], list[newIndex]) = (list[newIndex], list[oldIndex]);

        /// <summary>
        /// A null exception gives "".
        /// </summary>
        public static string getExceptionDetails(this Exception exception)
        {
            if (exception is not Exception e)
                return "";

            StringBuilder stringBuilder = new();
            WriteExceptionDetails(exception, stringBuilder, 0);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Inner exceptions are written recursively, each level indented five more spaces than its
        /// parent.
        /// </summary>
        private static void WriteExceptionDetails(Exception exception, StringBuilder builderToFill, int level)
        {
            string indent = new(' ', level);

            void append(string name, string value)
            {
                if (value != null)
                {
                    builderToFill.AppendFormat("{0}{1}: {2}{3}", indent, name, value, Environment.NewLine);
                }
            }

            if (level > 0)
            {
                builderToFill.AppendLine(indent + "=== INNER EXCEPTION ===");
            }
            append("Message", exception.Message);
            append("HResult", exception.HResult.ToString());
            // Null properties are passed as "", so every label is written even when it has no
            // value.
            append("HelpLink", exception.HelpLink ?? "");
            append("Source", exception.Source ?? "");
            append("StackTrace", exception.StackTrace ?? "");

            foreach (System.Collections.DictionaryEntry entry in exception.Data)
            {
                builderToFill.AppendFormat("{0} {1} = {2}{3}", indent, entry.Key, entry.Value, Environment.NewLine);
            }

            if (exception.InnerException != null)
            {
                WriteExceptionDetails(exception.InnerException, builderToFill, level + 5);
            }
        }

        /// <summary>
        /// Hours are not wrapped at 24, so 1 day 2:03:04 prints 26:03:04. Zero or negative spans
        /// print "-".
        /// </summary>
        public static string FormatHMT(this TimeSpan ts)
            => ts.TotalSeconds <= 0 ? "-" : $"{((long)ts.TotalHours):00}:{ts.Minutes:00}:{ts.Seconds:00}";

        /// <summary>
        /// Group separators and the decimal mark follow the current culture. Up to two decimals are
        /// kept, so 1234.567 prints as 1,234.57 under English formatting.
        /// </summary>
        public static string Pretty(this int i) => i.ToString("#,##0.##");

        public static string Pretty(this double d) => d.ToString("#,##0.##");

        public static string Pretty(this decimal d) => d.ToString("#,##0.##");

        public static string Pretty(this long l) => l.ToString("#,##0.##");

        /// <summary>
        /// Null prints as "-".
        /// </summary>
        public static string Pretty(this long? value) => value is long l ? l.Pretty() : "-";

        public static string Pretty(this int? value) => value is int i ? i.Pretty() : "-";

        public static bool IsEmpty(this IList list) => list.Count == 0;

        public static bool IsEmpty<T>(this T[] array) => array.Length == 0;

        public static bool IsEmpty(this IDictionary dict) => dict.Count == 0;

        /// <summary>
        /// Converts an enum value to its underlying type (byte, short, or int) based on size.
        /// </summary>
        public static int AsInteger<TEnum>(this TEnum enumValue)
            where TEnum : unmanaged, Enum
        {
            // The enum's bits are read by size, and byte and short widths are widened to int.
            // 8-byte enums throw.
            unsafe
            {
                return sizeof(TEnum) == sizeof(int) ? Unsafe.As<TEnum, int>(ref enumValue)
                     : sizeof(TEnum) == sizeof(byte) ? Unsafe.As<TEnum, byte>(ref enumValue)
                     : sizeof(TEnum) == sizeof(short) ? Unsafe.As<TEnum, short>(ref enumValue)
                     : throw new Exception("unsupported enum type");
            }
        }

        /// <summary>
        /// Get the proxy settings of the global settings and append them to an HttpClientHandle object
        /// </summary>
        /// <param name="handle">The HttpClienHandle object to which the proxy should be added</param>
        public static void SetProxy(this System.Net.Http.HttpClientHandler handle)
        {
            var gls = GlobalSettings.Settings;
            // An empty setting removes any proxy on the handler. A non-empty one is applied only
            // when no proxy is set yet, so a changed address does not replace an existing proxy.
            // HttpClientHandler rejects property changes after its first request, so call this
            // before sending.
            if (gls.Proxy == "")
            {
                if (handle.Proxy != null) // already has a proxy? remove it
                {
                    handle.Proxy = null;
                    handle.UseProxy = false;
                }
            }
            else
            {
                if (handle.Proxy != null) // already has a proxy? then don't add it again :)
                    return;

                // Credentials are attached only when a user name is set. The password is ignored
                // otherwise.
                System.Net.WebProxy proxy = new(gls.Proxy)
                {
                    Credentials = gls.ProxyUser != "" ?
                                  new System.Net.NetworkCredential(gls.ProxyUser, gls.ProxyPasswd)
                                  : null
                };
                handle.Proxy = proxy;
                handle.UseProxy = true;
            }
        }

        /// <summary>
        /// Adds p random seconds to the DateTime
        /// </summary>
        /// <param name="dt">The DateTime whose seconds should be increased</param>
        /// <param name="min">The minimum number added</param>
        /// <param name="max">The maximum number added</param>
        /// <returns>The new DateTime objec</returns>
        public static DateTime AddSecondsRandom(this DateTime dt, int min, int max)
        {
            // Reversed bounds are accepted. The upper bound is exclusive, so (10, 20) adds 10 to
            // 19 seconds and (5, 5) always adds 5. The minute and hour variants scale by 60 into
            // this method, so they also add whole seconds.
            if (min > max)
            {
                int temp = max;
                max = min;
                min = temp;
            }
            return dt.AddSeconds(Random.Shared.Next(min, max));
        }

        /// <summary>
        /// Adds p random minutes to the DateTime
        /// </summary>
        /// <param name="dt">The DateTime whose minutes should be increased</param>
        /// <param name="min">The minimum number added</param>
        /// <param name="max">The maximum number added</param>
        /// <returns>The new DateTime objec</returns>
        public static DateTime AddMinutesRandom(this DateTime dt, int min, int max) => dt.AddSecondsRandom(min * 60, max * 60);

        /// <summary>
        /// Adds p random hours to the DateTime
        /// </summary>
        /// <param name="dt">The DateTime whose hours should be increased</param>
        /// <param name="min">The minimum number added</param>
        /// <param name="max">The maximum number added</param>
        /// <returns>The new DateTime objec</returns>
        public static DateTime AddHoursRandom(this DateTime dt, int min, int max) => dt.AddMinutesRandom(min * 60, max * 60);

        /// <summary>
        /// Retrieves the lower 16 bits of a Int64 value
        /// </summary>
        /// <param name="val">The value of which the bits should be extracted</param>
        /// <returns>The lower 16 bits in an Int32 value</returns>
        public static int Lower16Bits(this long val) => (int)(val & 0xFFFF);

        /// <summary>
        /// Keeps the lowest byte, so 0x1234 gives 0x34 = 52.
        /// </summary>
        public static int Lower8Bits(this long val) => (int)(val & 0xFF);

        /// <summary>
        /// Retrieves the upper 16 bits of a Int64 value
        /// </summary>
        /// <param name="val">The value of which the bits should be extracted</param>
        /// <returns>The upper 16 bits in an Int32 value</returns>
        public static int Upper16Bits(this long val) => (int)(val >> 16);

        /// <summary>
        /// MinVal caps value at limit, and MaxVal raises it to limit: 7.MinVal(5) and 3.MaxVal(5)
        /// both give 5. A double NaN returns limit in both.
        /// </summary>
        public static int MinVal(this int value, int limit) => value < limit ? value : limit;
        public static double MinVal(this double value, double limit) => value < limit ? value : limit;
        public static long MinVal(this long value, long limit) => value < limit ? value : limit;
        public static decimal MinVal(this decimal value, decimal limit) => value < limit ? value : limit;
        public static TimeSpan MinVal(this TimeSpan value, TimeSpan limit) => value < limit ? value : limit;
        public static int MaxVal(this int value, int limit) => value > limit ? value : limit;
        public static double MaxVal(this double value, double limit) => value > limit ? value : limit;
        public static long MaxVal(this long value, long limit) => value > limit ? value : limit;
        public static decimal MaxVal(this decimal value, decimal limit) => value > limit ? value : limit;
        public static TimeSpan MaxVal(this TimeSpan value, TimeSpan limit) => value > limit ? value : limit;
        /// <summary>
        /// Both overloads round halves to even, so 2.345m to two digits gives 2.34.
        /// </summary>
        public static double Round(this double value, int digits) => Math.Round(value, digits);
        public static decimal Round(this decimal value, int digits) => Math.Round(value, digits);
    }
}
