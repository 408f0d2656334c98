// Stand-in for every outside host of the program (game server, SSO server, the maker's API, event
// schedule, web shop and coupon hosts, portrait images): one web host on a loopback port that
// routes by request path, reached through the TlsProxy. Tests start it in-process on free ports.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace TorleLix.Stubs;

public sealed class StandIn : IAsyncDisposable
{
    private WebApplication _web = null!;
    private TlsProxy _proxy = null!;

    public int ProxyPort => _proxy.Port;
    public int WebPort { get; private set; }
    public string CaFile { get; private set; } = "";

    /// <summary>
    /// Every request that reached the stand-in, as "METHOD path?query", oldest first.
    /// </summary>
    public List<string> Requests { get; } = [];

    public static async Task<StandIn> StartAsync(string caFile, int proxyPort = 0)
    {
        var standIn = new StandIn { CaFile = Path.GetFullPath(caFile) };
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var web = builder.Build();
        web.Use(async (ctx, next) =>
        {
            lock (standIn.Requests) standIn.Requests.Add($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}");
            await next();
        });
        standIn.Map(web);
        await web.StartAsync();
        standIn._web = web;
        standIn.WebPort = new Uri(web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First()).Port;
        standIn._proxy = new TlsProxy(proxyPort, standIn.WebPort, standIn.CaFile);
        return standIn;
    }

    /// <summary>The game server's characters and the commands it received.</summary>
    public GameServer Game { get; } = new();

    /// <summary>The maker's API, the SSO server, the event schedule, the web shop and the images.</summary>
    public OtherHosts Hosts { get; } = new();

    private void Map(WebApplication web)
    {
        Game.SsoCharacter = Hosts.SsoCharacter;
        Game.Map(web);
        Hosts.Map(web);
    }

    public async ValueTask DisposeAsync()
    {
        _proxy.Dispose();
        await _web.DisposeAsync();
    }
}
