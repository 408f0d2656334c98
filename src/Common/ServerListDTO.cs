/*
 * Describes the JSON shape of the server list: a root with a servers array whose entries use one-
 * and two-letter keys. Derived properties turn the raw country, merge date and server type into
 * typed values for the rest of the code.
 */
using System.Text.Json.Serialization;

namespace TorleLix.Common;

internal class ServerListRoot
{
    [JsonPropertyName("servers")]
    public List<GameServerInformation> Servers { get; set; } = [];
}

public class GameServerInformation
{
    [JsonPropertyName("i")]
    public int Id { get; set; }

    [JsonPropertyName("d")]
    public string Domain { get; set; } = "";

    [JsonPropertyName("c")]
    public string RawCountry { get; set; } = "";

    /// <summary>
    /// Falls back to SpecialServer, the enum default, when no code matches.
    /// </summary>
    public ServerCountry Country => Enum.GetValues<ServerCountry>()
        .FirstOrDefault(s => s.GetCountryCode() == RawCountry);

    [JsonPropertyName("md")]
    public string MergeDomain { get; set; } = "";

    [JsonPropertyName("m")]
    public string RawMergeDate { get; set; } = "";

    /// <summary>
    /// Parsed with the current culture; failures yield default(DateTime).
    /// </summary>
    public DateTime MergeDate =>
        DateTime.TryParse(RawMergeDate, out var date)
            ? date
            : default;

    public bool HasBeenMerged => !string.IsNullOrEmpty(MergeDomain);

    [JsonPropertyName("t")]
    public int RawServerType { get; set; }

    /// <summary>
    /// Cast without a range check, so unknown numbers pass through as undefined ServerType values.
    /// </summary>
    public ServerType ServerType => (ServerType)RawServerType;
}
