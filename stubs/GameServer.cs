// Stand-in for the game server (cmd.php): characters in memory (GameCharacter), password and SSO
// character login, sessions, and an answer to every command the program sends (GameCommands.cs),
// written with the program's own layouts (GameState.cs). Unknown commands answer the current state.
using System.Collections.Concurrent;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TorleLix.Common;
using TorleLix.SSO;

namespace TorleLix.Stubs;

/// <summary>A command as the stand-in received it: its name, its arguments, the character's name.</summary>
public sealed record ReceivedCommand(string Name, string[] Args, string? Character);

public sealed partial class GameServer
{
    private int nextPlayerId = 1000;

    /// <summary>The characters by name (case-insensitive).</summary>
    public ConcurrentDictionary<string, GameCharacter> Characters { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Every command received, oldest first.</summary>
    // A queue, so the tests can read it while the program's requests still arrive.
    public ConcurrentQueue<ReceivedCommand> Received { get; } = new();

    /// <summary>
    /// Makes a character with a password (a first password login of an unknown name makes one too).
    /// </summary>
    public GameCharacter AddCharacter(string name, string? password = null)
    {
        var c = Characters.GetOrAdd(name, n => new GameCharacter(n, Interlocked.Increment(ref nextPlayerId)));
        if (password != null)
            c.PasswordKey = SFTools.GetSHA1(password + GlobalSettings.Settings.HashConst);
        return c;
    }

    public void Map(WebApplication web) => web.MapGet("/cmd.php", (HttpContext ctx) =>
    {
        var q = ctx.Request.Query;
        var name = q["req"].ToString();
        string args;
        try { args = Encoding.UTF8.GetString(Convert.FromBase64String(q["params"].ToString())); }
        catch (FormatException) { args = ""; }
        var session = ctx.Request.Headers["PG-Session"].ToString();
        var bearer = ctx.Request.Headers.Authorization.ToString();
        return Results.Text(Answer(name, args, session, bearer).ToString());
    });

    /// <summary>The answer to one request: login commands find the character by name or id, all
    /// others by the session id that the login gave.</summary>
    public GameAnswer Answer(string name, string rawArgs, string session, string bearer = "")
    {
        var args = rawArgs.Split('/');
        GameCharacter? c;
        GameAnswer answer;
        if (name == LoginName)
            (c, answer) = Login(args);
        else if (name == SsoLoginName)
            (c, answer) = SsoLogin(args, bearer);
        else
        {
            c = Characters.Values.FirstOrDefault(ch => ch.SessionId != null && ch.SessionId == session);
            answer = c is null ? GameAnswer.Error("sessionid invalid") : Handle(c, name, args);
        }
        Received.Enqueue(new ReceivedCommand(name, args, c?.Name));
        return answer;
    }

    private static readonly string LoginName = Name<LoginCommand>();
    private static readonly string SsoLoginName = Name<SFAccountCharLoginCommand>();

    /// <summary>
    /// Arguments: user, SHA-1 of (SHA-1 of password and hash constant) and login count, login count.
    /// </summary>
    private (GameCharacter?, GameAnswer) Login(string[] args)
    {
        if (args.Length < 3 || args[0] == "")
            return (null, GameAnswer.Error("player not found"));
        var (user, hash, count) = (args[0], args[1], args[2]);
        var isNew = !Characters.ContainsKey(user);
        var c = AddCharacter(user);
        if (isNew && c.PasswordKey is null)
            c.FirstLogin = (hash, count);
        var ok = c.PasswordKey is { } key
            ? SFTools.GetSHA1(key + count) == hash
            : c.FirstLogin is { } first && first.Hash == hash && first.Count == count;
        if (!ok)
            return (c, GameAnswer.Error("player not found"));
        return (c, StartSession(c));
    }

    /// <summary>
    /// The SSO server's character behind a bearer token and character id (OtherHosts.SsoCharacter),
    /// or null when the token's user has no such character.
    /// </summary>
    public Func<string, string, SfAccountLinkedCharacter?>? SsoCharacter { get; set; }

    /// <summary>Arguments: uuid, character id (player id or name); a bearer token of the SSO server
    /// whose user has that character.</summary>
    private (GameCharacter?, GameAnswer) SsoLogin(string[] args, string bearer)
    {
        var token = bearer.StartsWith("Bearer ") ? bearer["Bearer ".Length..].Trim() : "";
        var id = args.Length > 1 ? args[1] : "";
        var c = Characters.Values.FirstOrDefault(ch => ch.PlayerId.ToString() == id || ch.Name.Equals(id, StringComparison.OrdinalIgnoreCase));
        if (token == "" || c is null || SsoCharacter?.Invoke(token, id) is null)
            return (c, GameAnswer.Error("player not found"));
        return (c, StartSession(c));
    }

    private static GameAnswer StartSession(GameCharacter c)
    {
        c.SessionId = Guid.NewGuid().ToString("N");
        c.CryptoId = "0-" + Random.Shared.NextInt64(10_000_000_000_000, 99_999_999_999_999);
        var a = new GameAnswer()
            .Add("sessionid", c.SessionId)
            .Add("cryptoid", c.CryptoId)
            .Add("login count", c.LoginCount);
        return GameState.Write(c, a);
    }

    /// <summary>The request name of a command type, as Command.CommandName derives it from the type name.</summary>
    public static string Name<T>() where T : ICommand
    {
        var n = typeof(T).Name;
        return n.EndsWith("Command") ? n[..^"Command".Length] : n;
    }
}
