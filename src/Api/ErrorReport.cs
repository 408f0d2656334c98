using System.Text.Json.Serialization;

namespace TorleLix.Api;

/// <summary>A log entry reported to the maker (POST errors/exception).</summary>
public sealed class ErrorReport
{
    [JsonPropertyName("hwid")]
    public required string HWID { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("entry")]
    public required TorleLixLogEntry Entry { get; init; }

    [JsonPropertyName("comment")]
    public string? Comment { get; init; }

    /// <summary>The anonymized settings of the entry's account.</summary>
    [JsonPropertyName("settings")]
    public string? Settings { get; init; }
}
