using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using TorleLix.Common;

namespace TorleLix.SSO;

/// <summary>
/// Simplified representation of a SSO account, using credentials to interact with it.
/// Allows you to login, and query the characters that are linked to the account.
/// Works for both SSO accounts, and normal SG/GF accounts.
/// </summary>
public class SfAccount
{
    /// <summary>
    /// One client is shared by all accounts. The handler is kept so the proxy can be applied before
    /// each request.
    /// </summary>
    private static readonly HttpClient _httpClient;
    private static readonly HttpClientHandler _httpClientHandler;
    private static readonly Uri BaseUrl;

    public SfAccount(SfAccountCredentials creds) => Credentials = creds;

    static SfAccount()
    {
        BaseUrl = new Uri("https://sso.playa-games.com/");
        _httpClientHandler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All };
        _httpClient = new HttpClient(_httpClientHandler, true);
    }

    public SfAccountData? LoggedInInfo { get; private set; }

    public SfAccountCredentials Credentials { get; set; } = null!; // This gets set by the constructor, so its fine

    public bool IsLoggedIn { get; private set; }
    public SfAccountSettings Settings { get; set; } = null!;
    /// <summary>
    /// Performs an request to the API, to check if there is an "valid" session going on,
    /// if this is not the case, it will send request to obtain the needed information for a valid session.
    /// One successful, <see cref="IsLoggedIn"/> will hold the state if we are logged in.
    /// </summary>
    /// <returns><see langword="true"/> if we are logged in</returns>
    public async Task<bool> Login()
    {
        if (await HasValidAuth().ConfigureAwait(false))
        {
            IsLoggedIn = true;
            return true;
        }

        List<string> queryPart =
        [
            "client_id=CLIENT_ID_PLACEHOLDER", "auth_type=access_token",
        ];

        // The password is never sent in plain text. It is SHA1-hashed with the configured constant
        // appended, then hashed again with "0" appended.
        var hashedPassword = SFTools.GetSHA1(SFTools.GetSHA1(Credentials.Password + GlobalSettings.Settings.HashConst) + "0");

        Dictionary<string, string> body = new()
        {
            { "username", Credentials.Username }, { "password", hashedPassword },
        };
        var response = await SendApiRequest("json/login", queryPart, body, HttpMethod.Post).ConfigureAwait(false);
        // A body that is not valid JSON throws JsonException instead of returning false.
        var responseObject = JsonSerializer.Deserialize<SfAccountLoginResponse>(response, SFSerializerContext.Default.SfAccountLoginResponse);
        if (responseObject is not { Success: true })
        {
            LoggedInInfo = null;
            IsLoggedIn = false;
            return false;
        }

        LoggedInInfo = responseObject.Data;
        IsLoggedIn = true;
        return true;
    }

    /// <summary>
    /// Fetches all the characters on the accounts, that are not irrelevant/discontinued.
    /// </summary>
    /// <returns>A list of all the characters on the account.</returns>
    public async Task<List<SfAccountLinkedCharacter>?> FetchCharacters()
    {
        // Returns null when the body deserializes to null.
        var response = await SendApiRequest("json/client/characters", null, null, HttpMethod.Get).ConfigureAwait(false);
        var responseObject = JsonSerializer.Deserialize(response, SFSerializerContext.Default.SfAccountClientCharactersResponse);
        return responseObject?.Data.Characters;
    }

    /// <summary>
    /// No request is sent before a first successful login.
    /// </summary>
    private async Task<bool> HasValidAuth()
    {
        if (LoggedInInfo is null)
        {
            return false;
        }

        var response = await SendApiRequest("login-status", null, null, HttpMethod.Get).ConfigureAwait(false);
        var responseObject = JsonSerializer.Deserialize(response, SFSerializerContext.Default.SfAccountLoginResponse);
        return responseObject?.Success ?? false;
    }

    public ICommand? GetCharLoginCommand(SfAccountLinkedCharacter character)
    {
        var data = LoggedInInfo;
        // Null until a login has succeeded.
        return data == null ? null : new SFAccountCharLoginCommand(data.GetUuid(), character.Id, data.GetToken());
    }

    private async Task<string> SendApiRequest(string endpoint, IEnumerable<string>? parameters, Dictionary<string, string>? formData, HttpMethod httpMethod)
    {
        if (parameters != null)
        {
            // Pairs are joined as given, without URL encoding, so callers must pass already
            // encoded values.
            endpoint += "?" + string.Join("&", parameters);
        }

        var url = new Uri(BaseUrl, endpoint);
        var msg = SFTools.NewBrowserRequest(httpMethod, url);
        if (formData != null)
        {
            msg.Content = new FormUrlEncodedContent(formData!);
        }

        msg.Headers.Add("Accept", "application/json");
        // If we are logged in, send the Auth header
        var token = LoggedInInfo?.GetToken();
        if (token != null)
        {
            msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        Extensions.SetProxy(_httpClientHandler);
        var resp = await _httpClient.SendAsync(msg).ConfigureAwait(false);
        // Error status codes do not throw. The body is returned and callers judge success from the
        // JSON.
        return await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
    }
}
