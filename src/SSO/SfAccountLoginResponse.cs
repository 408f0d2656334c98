using System.Text.Json.Serialization;

namespace TorleLix.SSO;

/// <summary>
/// Answer of the login and login-status requests.
/// </summary>
public sealed class SfAccountLoginResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("data")]
    public SfAccountData Data { get; set; }
}
