/*
 * Runs the remote-control HTTP server. Start opens an HttpListener, and a background thread
 * accepts contexts and starts one thread per request. ProcessRequest answers CORS preflights
 * directly; otherwise it runs the RemoteExecutor chain, writes a non-empty result as UTF-8, and
 * maps exceptions to 401, 404, 400 or 500, then closes the response and logs the elapsed time.
 * Stop clears and stops the listener, which ends the accept loop, and Stop does nothing unless
 * Running reports the accept thread alive.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Security;
using System.Text;
using TorleLix.Common;
using TorleLix.Remote.Data;
using TorleLix.Properties;
using static TorleLix.Common.Log;

namespace TorleLix.Remote;

public static class ServiceImplementation
{
    /// <summary>
    /// Time of the last full exception log per message text, shared by all request threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime> _lastFullErrorLog =
        new ConcurrentDictionary<string, DateTime>();

    private static readonly TimeSpan FullErrorLogThrottle = TimeSpan.FromMinutes(1);

    private static HttpListener _listener;
    private static Thread _httpServer;

    /// <summary>
    /// Logs a remoting error. Reports full exception details at most once per unique
    /// error message per <see cref="FullErrorLogThrottle"/> so that a burst of
    /// repeated failures can't flood the log.
    /// </summary>
    private static void LogRemotingError(string message, Exception ex)
    {
        var now = DateTime.Now;

        // Full details are logged the first time a message is seen and then only after more than a
        // minute: with the same message at 0 s, 30 s and 61 s, the first and third carry the
        // exception and the second only the text.
        var includeException = !_lastFullErrorLog.TryGetValue(message, out var last)
                               || now - last > FullErrorLogThrottle;

        if (includeException) _lastFullErrorLog[message] = now;

        GeneralLog.writeLog(message, LogWeight.Error, LogSource.Remoting, includeException ? ex : null);
    }

    /// <summary>
    /// WaitSleepJoin counts as running because the accept thread is in that state while blocked in
    /// GetContext.
    /// </summary>
    public static bool Running => _httpServer is
    {
        ThreadState: System.Threading.ThreadState.Running or System.Threading.ThreadState.WaitSleepJoin
    };

    /// <summary>
    /// A null user name concatenates as empty text.
    /// </summary>
    private static void LogCall(string authenticatedUser, string ip, int port, string requestUrl)
    {
        GeneralLog.writeLog(
            string.Format(Resources.remotecall, authenticatedUser + "@" + ip + ":" + port, requestUrl),
            LogWeight.Info, LogSource.Remoting);
    }

    private static void ProcessRequest(HttpListenerContext ctx)
    {
        // CORS for Browser access
        ctx.Response.Headers.Add("Access-Control-Allow-Origin", "*");
        // Only a preflight (OPTIONS with Access-Control-Request-Method) is answered here, without
        // authentication; a plain OPTIONS goes through RemoteExecutor like the other verbs.
        if (ctx.Request.HttpMethod == "OPTIONS" && ctx.Request.Headers["Access-Control-Request-Method"] != null)
        {
            // Browser check
            ctx.Response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
            ctx.Response.Headers.Add("Access-Control-Allow-Headers", "Authorization, Content-Type, Session-Id");
            ctx.Response.StatusCode = 204; // No Content
            ctx.Response.ContentLength64 = 0;
            ctx.Response.OutputStream.Close();
            return;
        }

        var stopWatch = new Stopwatch();
        stopWatch.Start();

        var raw = ctx.Request.RawUrl;
        // Logged before authentication, so the name comes from ctx.User and may be empty.
        LogCall(ctx.User?.Identity?.Name, ctx.Request.RemoteEndPoint.Address.ToString(),
            ctx.Request.RemoteEndPoint.Port, raw);

        try
        {
            var remoting = RemoteExecutor.Build(ctx);
            var result = remoting
                .CheckAuthentication()
                .FindTargetObject()
                .CheckAuthorization()
                .Execute()
                .GetResult();
            // An empty result leaves the default status 200 with no body; the session is created
            // only when there is a body, and before it is written.
            if (!string.IsNullOrEmpty(result))
            {
                var output = Encoding.UTF8.GetBytes(result);
                MyCustomUserNameValidator.CreateSession(ctx);
                ctx.Response.OutputStream.Write(output, 0, output.Length);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are checked directly and one level down, because methods called through
            // reflection surface as the inner exception of a TargetInvocationException.
            if (ex is SecurityException or UnauthorizedAccessException
                || ex.InnerException is UnauthorizedAccessException or SecurityException)
            {
                ctx.Response.StatusCode = 401; // Unauthorized
                // The Basic challenge lets a browser ask for credentials again.
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"\"");
                // A SecurityException is answered with 401 but not logged.
                if (ex is not SecurityException)
                    GeneralLog.writeLog((ex.InnerException ?? ex).Message, LogWeight.Warn, LogSource.Remoting);
                // Error details go to the client only when RemoteDebug is on.
                if (GlobalSettings.Settings.RemoteDebug)
                {
                    var responseText = Encoding.UTF8.GetBytes(
                        RemoteBaseClass.Serialize(new RemoteException(ex.InnerException ?? ex), false, false));
                    ctx.Response.OutputStream.Write(responseText, 0, responseText.Length);
                }
            }
            else if ((ex as NotFoundException ?? ex.InnerException as NotFoundException) is NotFoundException nfe)
            {
                // A path that matches nothing throws directly, an operation's own one comes inner.
                ctx.Response.StatusCode = 404; // Object not found
                if (GlobalSettings.Settings.RemoteDebug)
                {
                    var responseText = Encoding.UTF8.GetBytes(
                        RemoteBaseClass.Serialize(new RemoteException(nfe), false, false));
                    ctx.Response.OutputStream.Write(responseText, 0, responseText.Length);
                }
            }
            else if ((ex as BadRequestException ?? ex.InnerException as BadRequestException) is BadRequestException bre)
            {
                // Unlike the other cases, a bad request always returns its error body, not only
                // with RemoteDebug.
                ctx.Response.StatusCode = 400; // Bad Request
                var responseText = Encoding.UTF8.GetBytes(
                    RemoteBaseClass.Serialize(new RemoteException(bre), false, false));
                ctx.Response.OutputStream.Write(responseText, 0, responseText.Length);
            }
            else
            {
                // Anything not matched above is a 500 and is logged as an error.
                ctx.Response.StatusCode = 500; // Internal Server Error
                LogRemotingError(ex.Message, ex);
                if (GlobalSettings.Settings.RemoteDebug)
                {
                    var responseText = Encoding.UTF8.GetBytes(
                        RemoteBaseClass.Serialize(new RemoteException(ex), false, false));
                    ctx.Response.OutputStream.Write(responseText, 0, responseText.Length);
                }
            }
        }

        // Closed on every path through the try, which sends the response; the preflight branch
        // closes it itself before returning.
        ctx.Response.OutputStream.Close();

        stopWatch.Stop();
        GeneralLog.writeLog(string.Format(Resources.RemotingTimer, raw, stopWatch.ElapsedMilliseconds),
            LogWeight.Debug, LogSource.Remoting);
    }

    public static bool Start()
    {
        // Disabled remote access is not a failure, so Start still returns true.
        if (!GlobalSettings.Settings.EnableRemoteAccess) return true;
        try
        {
            _listener = new HttpListener();
            // HttpListener requires the prefix to end with '/'; binding it can need elevated
            // rights, which the error message below points to.
            _listener.Prefixes.Add($"http://{GlobalSettings.Settings.RemoteIP}:{GlobalSettings.Settings.RemotePort}/");
            // Anonymous, because RemoteExecutor parses the credentials from the Authorization
            // header itself.
            _listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            _listener.Start();
            _httpServer = ThreadManager.NewThread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks. After Stop it throws, which ends this loop quietly
                        // through the catch below.
                        var ctx = _listener.GetContext();
                        if (ctx != null)
                        {
                            // Each request gets its own thread, so a slow call doesn't hold up
                            // accepting and the thread-static RequestInformation belongs to one
                            // request.
                            ThreadManager.NewThread(() => { ProcessRequest(ctx); }, "Remote Request",
                                false).Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A listener that Stop closed (and cleared) is no failure.
                    if (_listener is { IsListening: true })
                        GeneralLog.writeLog(
                            "Couldn't start Remote Control Server. Reason: " + ex.Message +
                            " (Does the Bot run with admin privileges?)",
                            LogWeight.Error, LogSource.Remoting);
                }
            }, "HttpListener", false);
            _httpServer.Start();
            return true;
        }
        catch (HttpListenerException ex)
        {
            GeneralLog.writeLog(
                "Couldn't start Remote Control Server. Reason: " + ex.Message +
                " (Does the Bot run with admin privileges?)",
                LogWeight.Error, LogSource.Remoting);
            // Fields are reset so Running reports false and a later Start begins afresh.
            _httpServer = null;
            if (_listener != null)
            {
                if (_listener.IsListening)
                    _listener.Stop();
                _listener = null;
            }

            return false;
        }
    }

    public static void Stop()
    {
        // Running is false before Start, after a failed Start, and once the accept thread has
        // ended.
        if (!Running) return;
        // The field is cleared first, so the accept thread that the stop wakes sees a stopped listener.
        var listener = _listener;
        _listener = null;
        listener.Stop();
        _httpServer = null;
    }
}
