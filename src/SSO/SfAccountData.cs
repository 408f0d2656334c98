/*
 * Deserialization target for the token, account and sso fields of a JSON response; GetUuid and
 * GetToken read the account id and the access token from the nested objects.
 */
using System.Text.Json.Serialization;

namespace TorleLix.SSO;

public sealed class SfAccountData
{
    [JsonPropertyName("token")]
    public SfAccountSessionToken Token { get; set; }

    [JsonPropertyName("account")]
    public SfAccountAuth Account { get; set; }

    [JsonPropertyName("sso")]
    public List<object> Sso { get; set; }
    public string GetUuid() => Account.Uuid;

    public string GetToken() => Token.AccessToken;
}
