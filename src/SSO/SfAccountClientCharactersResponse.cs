using System.Text.Json.Serialization;

namespace TorleLix.SSO;

/// <summary>
/// Answer of the characters request.
/// </summary>
public sealed class SfAccountClientCharactersResponse
{
    [JsonPropertyName("data")]
    public SfAccountLinkedCharacterData Data { get; set; }
}
