/*
 * Holds the account and command that a raw server response belongs to, with helpers that split
 * slash-separated data and mask numbers to their low bits.
 */
#pragma warning disable CA1304, CA1305, CA1311, CA1848
using System.Diagnostics;

namespace TorleLix.Common;

[DebuggerDisplay("{this.GetType().Name}: {RawResponse}")]
public class BaseResponse
{
    #region constructor

    public BaseResponse(Account acc, ICommand cmd, string raw = "")
    {
        Account = acc;
        Command = cmd;
        RawResponse = raw;
    }

    #endregion

    #region properties

    public Account Account { get; set; }
    public ICommand Command { get; set; }
    private string RawResponse { get; }

    #endregion

    #region methods

    internal static List<string> MakeList(string rawData, bool skipEmptyRawDataEntries = false)
    {
        // An entry that contains a semicolon keeps only the part after its first one, so "a/1;2;3"
        // gives a and 2.
        return rawData.Split('/',
                          skipEmptyRawDataEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None)
                      .Select(s => !s.Contains(';') ? s : s.Split(';')[1])
                      .ToList();
    }

    internal static int LowerBits(string value)
    {
        // Keeps the low 16 bits, so 65537 gives 1.
        return (int)(Convert.ToInt64(value) & 0xFFFF);
    }

    #endregion
}
