using System.Runtime.InteropServices;
using TorleLix.Common;

namespace TorleLix;

/// <summary>
/// The console start: builds the bot from Acc.ini (accounts with Autologin start on load), runs
/// until the process is asked to stop (Ctrl+C or SIGTERM), then stops and logs out every account.
/// </summary>
public class Program : BaseProgram
{
    private Program() : base(AppType.Console)
    {
    }

    public static void Main()
    {
        OnUpdateStatus += e => Console.WriteLine($"{e.Status}: {e.SubStatus} ({e.Progress}%)");
        var program = new Program();
        program.Start(program.Run);
    }

    private void Run()
    {
        using var stopRequested = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stopRequested.Set();
        };
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c =>
        {
            c.Cancel = true;
            stopRequested.Set();
        });

        var bot = Bot.CurrentBot;
        stopRequested.Wait();
        bot.stopAllAccounts();
        bot.logoutAllAccounts();
    }
}
