using System.Text.Json.Serialization;

namespace TorleLix.Api;

/// <summary>An error text that the game server answered to a command (POST errors/server).</summary>
public sealed class ServerErrorReport
{
    [JsonPropertyName("hwid")]
    public required string HWID { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("account")]
    public string? Account { get; init; }

    [JsonPropertyName("command")]
    public required string Command { get; init; }

    [JsonPropertyName("responseType")]
    public string? ResponseType { get; init; }

    [JsonPropertyName("error")]
    public required string Error { get; init; }
}
