using System.Text.Json.Serialization;

namespace TorleLix.SSO;

/// <summary>
/// One character linked to the account: its id for the character login, its name and game server.
/// </summary>
public sealed class SfAccountLinkedCharacter
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("server_id")]
    public int ServerId { get; set; }
}
