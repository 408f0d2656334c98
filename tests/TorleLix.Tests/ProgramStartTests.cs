/*
 * Runs the program as a separate dotnet process from a copy of the test build in a fresh temp
 * directory, with an Acc.ini holding two autologin accounts. The test polls the remote API until
 * the tree lists STARTER. It then polls Harness.StandIn's game until both users have sent Login,
 * and checks for the lock file and the database. The finally block sends SIGTERM, which must end
 * the process within a minute. Afterwards the lock file must be gone, the logs must hold no
 * remote-server start failure, the console must show the bot status news, and Acc.ini must have
 * gained a SID.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text;

namespace TorleLix.Tests;

/// <summary>The program run as its users run it, as a process of its own.</summary>
public class ProgramStartTests
{
    [Fact]
    public async Task Start_serves_the_api_logs_in_the_ini_account_and_stops_cleanly_on_sigterm()
    {
        var standIn = Harness.StandIn;
        var dir = Directory.CreateTempSubdirectory("torlelix-start").FullName;
        // The program's build is copied beside the tests, with its own deps and runtimeconfig.
        var build = AppContext.BaseDirectory;
        foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(dir, Path.GetRelativePath(build, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        // What an earlier run left beside the build is not part of it.
        foreach (var leftover in new[] { "TorleLix.db", ".bot.lock" })
            File.Delete(Path.Combine(dir, leftover));
        if (Directory.Exists(Path.Combine(dir, "logs")))
            Directory.Delete(Path.Combine(dir, "logs"), true);
        var remotePort = Harness.FreePort();
        // An account with a wrong password waits to log in again; the stop ends its wait too.
        standIn.Game.AddCharacter("starterbadpw", "right");
        File.WriteAllText(Path.Combine(dir, "Acc.ini"),
            Harness.CommonBlock(standIn.ProxyPort, remotePort) + Harness.AccountBlock("STARTER", "starter", "pass", autologin: true)
            + Harness.AccountBlock("STARTBAD", "starterbadpw", "wrong", autologin: true));

        var start = new ProcessStartInfo("dotnet", "TorleLix.dll") { WorkingDirectory = dir, RedirectStandardOutput = true };
        // SSL_CERT_FILE and HTTPS_PROXY send the child process's outbound HTTPS through
        // Harness.StandIn's proxy and make it trust the harness CA file.
        start.Environment["SSL_CERT_FILE"] = Harness.CaFile;
        start.Environment["HTTPS_PROXY"] = $"http://127.0.0.1:{standIn.ProxyPort}";
        using var process = Process.Start(start)!;
        var console = new StringBuilder();
        // Output lines arrive on another thread, so the builder is locked both here and when it is
        // read after the process exits.
        process.OutputDataReceived += (_, e) => { lock (console) console.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        try
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Harness.AdminUser}:{Harness.AdminPassword}")));
            string? tree = null;
            // Polls up to 120 times at 500 ms, about a minute. Connection failures while the
            // server is still starting are swallowed, and the loop ends as soon as the tree names
            // STARTER.
            for (var i = 0; i < 120 && !(tree?.Contains("STARTER") ?? false) ; i++)
            {
                await Task.Delay(500);
                try { tree = await http.GetStringAsync($"http://127.0.0.1:{remotePort}/"); } catch (HttpRequestException) { }
            }
            Assert.Contains("STARTER", tree);
            bool LoginOf(string user) => standIn.Game.Received.ToList().Any(c => c.Name == "Login" && c.Args[0] == user);
            for (var i = 0; i < 120 && !(LoginOf("starter") && LoginOf("starterbadpw")); i++)
                await Task.Delay(500);
            Assert.True(LoginOf("starter"));
            Assert.True(File.Exists(Path.Combine(dir, ".bot.lock")));
            Assert.True(File.Exists(Path.Combine(dir, "TorleLix.db")));
        }
        finally
        {
            // Runs even when an assertion above failed, so the child never outlives the test; kill
            // -TERM needs a Unix kill command.
            Process.Start("kill", $"-TERM {process.Id}")!.WaitForExit();
            Assert.True(process.WaitForExit(60_000), "the program did not stop on SIGTERM");
        }

        Assert.False(File.Exists(Path.Combine(dir, ".bot.lock")));
        var logs = Directory.GetFiles(Path.Combine(dir, "logs"), "*", SearchOption.AllDirectories);
        Assert.NotEmpty(logs);
        Assert.DoesNotContain(logs, log => File.ReadAllText(log).Contains("Couldn't start Remote Control Server"));
        // The bot status news of the maker's API are shown on the console.
        lock (console) Assert.Contains(standIn.Hosts.BotStatus.News.Values.Single(), console.ToString());
        Assert.Contains("SID=", File.ReadAllText(Path.Combine(dir, "Acc.ini")));
    }
}
