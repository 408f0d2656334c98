using System.Text.Json.Serialization;

namespace TorleLix.SSO;

/// <summary>
/// The bearer token of a logged-in SSO session.
/// </summary>
public sealed class SfAccountSessionToken
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }
}
