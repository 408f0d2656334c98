/*
 * Holds the BotStatus resource as parsed from JSON. Fields absent from the JSON stay null or zero,
 * and News falls back to an empty dictionary.
 */
using System.Text.Json.Serialization;

namespace TorleLix.Api;

/// <summary>The resource BotStatus.</summary>
public sealed class StatusResponse
{
    [JsonPropertyName("notice")]
    public string? Notice { get; set; }

    [JsonPropertyName("appVersion")]
    public long AppVersion { get; set; }

    [JsonPropertyName("news")]
    public Dictionary<string, string> News { get; set; } = [];

    [JsonPropertyName("userAgent")]
    public string? UserAgent { get; set; }
}
