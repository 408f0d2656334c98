// Starts the stand-ins for the program's outside hosts: `dotnet run --project stubs -- [proxyPort]`.
using TorleLix.Stubs;

var port = args.Length > 0 ? int.Parse(args[0]) : 8888;
var caFile = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "ca.pem");
await using var standIn = await StandIn.StartAsync(File.Exists("stubs/ca.pem") ? "stubs/ca.pem" : caFile, port);
Console.WriteLine($"Stand-in proxy on 127.0.0.1:{standIn.ProxyPort}, CA {standIn.CaFile}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
using var sigterm = System.Runtime.InteropServices.PosixSignalRegistration.Create(
    System.Runtime.InteropServices.PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
await stop.Task;
