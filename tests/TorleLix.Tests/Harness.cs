using System.Net;
using System.Net.Sockets;
using TorleLix.Common;
using TorleLix.Stubs;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TorleLix.Tests;

/// <summary>
/// Starts the stand-ins in-process on free ports and, once, the program's base (settings, logs,
/// database, remote API) the way the start does, with an Acc.ini that points at the stand-ins.
/// </summary>
public static class Harness
{
    public const string AdminUser = "admin";
    public const string AdminPassword = "secret";
    public const string GameHost = "s1.game.example";

    public static readonly string RepoRoot = FindRepoRoot();
    public static readonly string CaFile = Path.Combine(RepoRoot, "stubs", "ca.pem");

    private static readonly Lazy<StandIn> LazyStandIn = new(() =>
    {
        // Acc.ini is written before any of the program's types reads it.
        var proxyPort = FreePort();
        RemotePort = FreePort();
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Acc.ini"), CommonBlock(proxyPort, RemotePort));
        // Started off the test's synchronisation context, so that no continuation waits for it.
        var standIn = Task.Run(() => StandIn.StartAsync(CaFile, proxyPort)).GetAwaiter().GetResult();
        // For the clients that never call SetProxy (the event schedule).
        Environment.SetEnvironmentVariable("HTTPS_PROXY", $"http://127.0.0.1:{standIn.ProxyPort}");
        return standIn;
    });
    private static readonly Lazy<int> LazyProgram = new(() => Task.Run(StartProgram).GetAwaiter().GetResult());

    public static StandIn StandIn => LazyStandIn.Value;

    public static int RemotePort { get; private set; }

    /// <summary>Makes sure the stand-ins run and the program's base has started.</summary>
    public static void EnsureStarted() => _ = LazyProgram.Value;

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>The [COMMON] block of an Acc.ini that points the program at the stand-ins.</summary>
    public static string CommonBlock(int proxyPort, int remotePort) => $"""
        [COMMON]
        PROXY=http://127.0.0.1:{proxyPort}
        REMOTE=1
        REMOTE.IP=127.0.0.1
        REMOTE.PORT={remotePort}
        REMOTE.MASTER={AdminUser}
        REMOTE.MASTERPASSWORD={AdminPassword}
        NOTIFY.LEVEL=Info

        """;

    /// <summary>An account block for a character on the stand-in game server.</summary>
    public static string AccountBlock(string block, string user, string password, bool autologin = false) => $"""
        [{block}]
        URL={GameHost}
        USER={user}
        PASSWORD={password}
        AUTOLOGIN={(autologin ? 1 : 0)}

        """;

    private static int StartProgram()
    {
        _ = StandIn;
        _ = new TestProgram();
        _ = Utilities.DatabaseManager.GetRuntimeInfo("INIT");
        _ = Bot.CurrentBot;
        return 0;
    }

    /// <summary>Adds an account to the running bot the way Acc.ini loading does, and logs it in.</summary>
    public static Account LoginNewAccount(string user, string password = "pass")
    {
        EnsureStarted();
        var block = user.ToUpperInvariant();
        var acc = new Account(new Settings(block) { Address = GameHost, User = user, Password = password }, false);
        Bot.CurrentBot.addAccount(acc);
        var (ok, _) = acc.login();
        Assert.True(ok, "login at the stand-in failed");
        return acc;
    }

    private static string FindRepoRoot() => typeof(Harness).Assembly
        .GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
        .Cast<System.Reflection.AssemblyMetadataAttribute>().Single(a => a.Key == "RepoRoot").Value!;

    private sealed class TestProgram() : BaseProgram(AppType.Console);
}
