using System.Text.Json.Serialization;

namespace TorleLix.SSO;

/// <summary>
/// The SSO account itself; its uuid goes into the character login.
/// </summary>
public sealed class SfAccountAuth
{
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }
}
