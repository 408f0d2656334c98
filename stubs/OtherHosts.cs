// Stand-in for the maker's API (resources/{name}, mail/log, mail/progress, errors/exception,
// errors/server, updates/latest, updates/download). The SSO server, the event schedule, the web shop,
// the coupon host and the portrait images are the other parts of this class (OtherHosts*.cs).
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TorleLix.Api;
using TorleLix.Common;

namespace TorleLix.Stubs;

/// <summary>A game server in the server list (resource sf_data).</summary>
public sealed record ListedServer(int Id, string Domain, string Country = "eu");

/// <summary>The build that updates/latest offers; by default the running version, so no update.</summary>
public sealed class UpdateOffer
{
    public string Version { get; set; } = BaseProgram.FullVersion;
    public byte[] Bytes { get; set; } = [];
    /// <summary>Sections of the changelog, keyed by the headings the program reads.</summary>
    public Dictionary<string, string> Changelog { get; set; } = [];
}

public sealed partial class OtherHosts
{
    /// <summary>The stand-in game server the README's example account uses.</summary>
    public const string GameHost = "s1.game.example";

    public List<ListedServer> Servers { get; } = [new(1, GameHost)];

    public StatusResponse BotStatus { get; } = new()
    {
        Notice = "Stand-in notice: all stand-in servers are up.",
        AppVersion = 2_700_000_000_001L,
        News = new() { ["1"] = "Stand-in news: the stand-in hosts answer." }
    };

    /// <summary>Mails posted to mail/log and mail/progress, oldest first.</summary>
    public List<TorleLixNotification> Mails { get; } = [];

    /// <summary>Reports posted to errors/exception.</summary>
    public List<ErrorReport> ErrorReports { get; } = [];

    /// <summary>Reports posted to errors/server.</summary>
    public List<ServerErrorReport> ServerErrorReports { get; } = [];

    public UpdateOffer OfferedUpdate { get; set; } = new();

    public void Map(WebApplication web)
    {
        web.MapGet("/resources/{name}", (string name) => Resource(name) is { } json
            ? Results.Text(json.ToJsonString(), "application/json")
            : Results.NotFound());
        web.MapPost("/mail/log", (HttpRequest r) => Keep<TorleLixLogNotification, TorleLixNotification>(r, Mails));
        web.MapPost("/mail/progress", (HttpRequest r) => Keep<TorleLixProgressNotification, TorleLixNotification>(r, Mails));
        web.MapPost("/errors/exception", (HttpRequest r) => Keep<ErrorReport, ErrorReport>(r, ErrorReports));
        web.MapPost("/errors/server", (HttpRequest r) => Keep<ServerErrorReport, ServerErrorReport>(r, ServerErrorReports));
        web.MapGet("/updates/latest", (string? channel) => Results.Text(JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["Version"] = OfferedUpdate.Version,
            ["isvisible"] = ((int)(Enum.TryParse(channel, true, out UpdateChannel c) ? c : UpdateChannel.Stable)).ToString(),
            ["Changelog"] = JsonSerializer.Serialize(OfferedUpdate.Changelog)
        }), "application/json"));
        web.MapGet("/updates/download", (int version) => version == System.Version.Parse(OfferedUpdate.Version).Minor
            ? Results.Bytes(OfferedUpdate.Bytes, "application/octet-stream")
            : Results.NotFound());
        MapSso(web);
        MapWeb(web);
    }

    /// <summary>Keeps a posted value that parses as T; anything else is refused.</summary>
    private static async Task<IResult> Keep<T, TList>(HttpRequest request, List<TList> list) where T : TList
    {
        T? value;
        try
        {
            value = await JsonSerializer.DeserializeAsync<T>(request.Body);
        }
        catch (JsonException e)
        {
            return Results.BadRequest(e.Message);
        }
        if (value is null)
            return Results.BadRequest();
        lock (list) list.Add(value);
        return Results.Ok();
    }

    /// <summary>The resource of that name, in the shape its parser in the program reads.</summary>
    private JsonNode? Resource(string name) => name switch
    {
        nameof(RemoteResource.sf_data) => new JsonObject
        {
            ["servers"] = new JsonArray([.. Servers.Select(s => (JsonNode)new JsonObject
            {
                ["i"] = s.Id, ["d"] = s.Domain, ["c"] = s.Country, ["md"] = "", ["m"] = "", ["t"] = 0
            })])
        },
        nameof(RemoteResource.BotStatus) => JsonSerializer.SerializeToNode(BotStatus),
        nameof(RemoteResource.Dungeons) => new JsonObject(Enum.GetValues<DungeonType>()
            .Where(d => d != DungeonType.None && !d.ToString().StartsWith("Pet_"))
            .Select(d =>
            {
                int levels = d == DungeonType.Tower ? 100 : 10;
                return KeyValuePair.Create(d.ToString(), (JsonNode?)new JsonObject
                {
                    ["levels"] = levels,
                    ["monsters"] = new JsonArray([.. Enumerable.Range(1, levels).Select(i => Monster($"{d}_{i}", (int)d * 10 + i))])
                });
            })),
        nameof(RemoteResource.Pets) => new JsonObject(Enum.GetValues<PetClass>().Where(p => p != PetClass.None)
            .Select(p => KeyValuePair.Create(p.ToString(), (JsonNode?)new JsonArray([.. Enumerable.Range(1, 20)
                .Select(k => Monster($"{p}_pet_{k}", k * 10, ((int)p - 1) * 20 + k))])))),
        nameof(RemoteResource.GuildRaids) => new JsonObject(Enum.GetValues<GuildRaidType>().Where(r => r != GuildRaidType.None)
            .Select(r => KeyValuePair.Create(r.ToString(), (JsonNode?)new JsonObject
            {
                ["id"] = (int)r,
                ["price"] = (int)r * 1000,
                ["monsters"] = new JsonArray([.. Enumerable.Range(1, 3).Select(i => Monster($"{r}_{i}", (int)r * 10 + i))]),
                ["boss"] = Monster($"{r}_boss", (int)r * 10 + 5)
            }))),
        nameof(RemoteResource.GuildPortal) => new JsonArray([.. Enumerable.Range(1, 50).Select(i => Monster($"Portal_{i}", i * 10))]),
        _ => null
    };

    /// <summary>A monster whose values follow from its level, in the keys Monster.ParseJson reads.</summary>
    private static JsonNode Monster(string name, int level, int id = 0) => new JsonObject
    {
        ["id"] = id,
        ["name"] = name,
        ["class"] = ((ClassType)(1 + level % 3)).ToString(),
        ["level"] = level,
        ["strength"] = level * 8L,
        ["dexterity"] = level * 8L,
        ["intelligence"] = level * 8L,
        ["constitution"] = level * 10L,
        ["luck"] = level * 4L,
        ["life"] = level * level * 50L,
        ["min_dmg"] = level * 2,
        ["max_dmg"] = level * 4
    };
}
