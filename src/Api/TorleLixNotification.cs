using System.Text.Json.Serialization;

namespace TorleLix.Api;

/// <summary>A mail that the API sends to the receiver for this installation.</summary>
public abstract class TorleLixNotification
{
    [JsonPropertyName("receiver")]
    public required string Receiver { get; init; }

    [JsonPropertyName("hwid")]
    public required string HWID { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("language")]
    public required string Language { get; init; }
}
