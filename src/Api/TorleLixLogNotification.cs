using System.Text.Json.Serialization;

namespace TorleLix.Api;

/// <summary>Log entries mailed at or above the notify level.</summary>
public sealed class TorleLixLogNotification : TorleLixNotification
{
    [JsonPropertyName("entries")]
    public required TorleLixLogEntry[] Entries { get; init; }
}
