// Stand-in for the SSO server: POST json/login (form username + hashed password), GET login-status
// and GET json/client/characters (both with the bearer token that the login gave).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TorleLix.SSO;

namespace TorleLix.Stubs;

/// <summary>
/// An SSO user and the characters linked to it (each on a server of the server list). A character's
/// id is its name, which the game server stand-in takes as the character login's id.
/// </summary>
public sealed class SsoUser(string password)
{
    public string Password { get; set; } = password;
    public string Uuid { get; } = Guid.NewGuid().ToString();
    public List<SfAccountLinkedCharacter> Characters { get; } = [];

    public SsoUser With(string name, int serverId)
    {
        Characters.Add(new() { Id = name, Name = name, ServerId = serverId });
        return this;
    }
}

public sealed partial class OtherHosts
{
    /// <summary>The constant the program appends to a password before hashing (its HashConst setting).</summary>
    public string HashConst { get; set; } = "";

    /// <summary>SSO users by user name (e-mail), compared without case.</summary>
    public Dictionary<string, SsoUser> SsoUsers { get; } = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sso@example.com"] = new SsoUser("secret").With("SsoHero", 1)
    };

    /// <summary>Bearer tokens handed out by json/login, with their user.</summary>
    public Dictionary<string, string> SsoTokens { get; } = [];

    /// <summary>
    /// The character behind a character login: the one with that id of the token's user, or null.
    /// For the game server's SFAccountCharLoginCommand.
    /// </summary>
    public SfAccountLinkedCharacter? SsoCharacter(string bearerToken, string characterId)
    {
        lock (SsoTokens)
            return SsoTokens.TryGetValue(bearerToken, out var user) && SsoUsers.TryGetValue(user, out var sso)
                ? sso.Characters.FirstOrDefault(c => c.Id == characterId)
                : null;
    }

    private void MapSso(WebApplication web)
    {
        web.MapPost("/json/login", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string user = form["username"].ToString();
            if (!SsoUsers.TryGetValue(user, out var sso) || form["password"] != Sha1(Sha1(sso.Password + HashConst) + "0"))
                return Json(new SfAccountLoginResponse { Success = false }, StatusCodes.Status401Unauthorized);
            string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
            lock (SsoTokens) SsoTokens[token] = user;
            return Json(new SfAccountLoginResponse { Success = true, Data = Data(sso, token) });
        });
        web.MapGet("/login-status", (HttpRequest request) => SsoUserOf(request) is (SsoUser sso, string token)
            ? Json(new SfAccountLoginResponse { Success = true, Data = Data(sso, token) })
            : Json(new SfAccountLoginResponse { Success = false }, StatusCodes.Status401Unauthorized));
        web.MapGet("/json/client/characters", (HttpRequest request) => SsoUserOf(request) is (SsoUser sso, _)
            ? Json(new SfAccountClientCharactersResponse { Data = new() { Characters = sso.Characters } })
            : Json(new SfAccountLoginResponse { Success = false }, StatusCodes.Status401Unauthorized));
    }

    private (SsoUser, string)? SsoUserOf(HttpRequest request)
    {
        string auth = request.Headers.Authorization.ToString();
        string token = auth.StartsWith("Bearer ") ? auth["Bearer ".Length..] : "";
        lock (SsoTokens)
            return SsoTokens.TryGetValue(token, out var user) && SsoUsers.TryGetValue(user, out var sso) ? (sso, token) : null;
    }

    private static SfAccountData Data(SsoUser sso, string token) => new()
    {
        Token = new() { AccessToken = token },
        Account = new() { Uuid = sso.Uuid },
        Sso = []
    };

    private static string Sha1(string text) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));

    private static IResult Json<T>(T value, int status = StatusCodes.Status200OK)
        => Results.Text(JsonSerializer.Serialize(value), "application/json", Encoding.UTF8, status);
}
