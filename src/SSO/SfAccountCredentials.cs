using System.Text.Json;
using System.Text.Json.Serialization;
using TorleLix.Common;

namespace TorleLix.SSO;

/// <summary>
/// Credential information, to be used for SSO login.
/// </summary>
/// <param name="username">Username of the account</param>
/// <param name="password">Password of the account</param>
public sealed class SfAccountCredentials(string username, string password)
{
    /// <summary>
    /// Username of the account. For sso accounts, this is an email
    /// </summary>
    [JsonPropertyName("user")]
    public string Username { get; set; } = username;

    /// <summary>
    /// (Unhashed) password of the account
    /// </summary>
    [JsonPropertyName("pass")]
    public string Password { get; set; } = password;

    /// <summary>
    /// Uses the short keys "user" and "pass". The password is stored as given, not hashed.
    /// </summary>
    public string ToJson()
        => JsonSerializer.Serialize(this, SFSerializerContext.Default.SfAccountCredentials);

    /// <summary>
    /// Returns null for a JSON null. Invalid JSON throws JsonException.
    /// </summary>
    public static SfAccountCredentials? Parse(string creds)
        => JsonSerializer.Deserialize(creds, SFSerializerContext.Default.SfAccountCredentials);
}
