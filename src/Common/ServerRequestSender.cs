/*
 * Sends command requests to a server endpoint over HTTPS through one static HttpClient that every
 * instance shares. The constructor turns a base address into an https URL with the default port
 * and the path cmd.php. Send base64-encodes the command arguments, URL-escapes them with the
 * session id, and appends the caller's extra parameters. It records the full URL in
 * LastSendRequest, then builds a fresh request for each attempt, carrying session and player
 * headers plus bearer auth for a login command. Cancelled or timed-out sends are retried, up to
 * three attempts in all.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace TorleLix.Common;

public class ServerRequestSender : IDisposable
{
    /// <summary>
    /// Static, so one connection pool and one handler serve every instance; the client is created
    /// with disposeHandler true, so it owns the handler.
    /// </summary>
    private static readonly HttpClient HttpClient;
    private static readonly HttpClientHandler HttpClientHandler;
    public Uri ServerUrl;

    static ServerRequestSender()
    {
        HttpClientHandler = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All };
        HttpClient = new HttpClient(HttpClientHandler, true)
        {
            // INC Restardierte aus den Hdd State gesaugte Weapons können bei sehr vielen zulange zum XP Senden brauchen und failen sonst. Scheint auch gute weitere Configs zu enthalten
            Timeout = TimeSpan.FromMinutes(5)
        };
    }

    public ServerRequestSender(string baseUri)
    {
        ServerUrl = new UriBuilder(baseUri) { Port = -1, Scheme = Uri.UriSchemeHttps, Path = "cmd.php" }.Uri;
        LastSendRequest = string.Empty;
    }

    public string LastSendRequest { get; private set; }

    private bool disposedValue;
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public async Task<string> Send(Account acc, ICommand command, List<string> additionalParameters)
    {
        string commandArgs = command.CommandArgs();
        // Base64 output can contain '+', '/' and '=', which is why the params value is escaped
        // again below.
        string requestParams = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(commandArgs));

        List<string> parameters = new List<string>(3)
        {
            $"req={command.CommandName()}",
            $"params={Uri.EscapeDataString(requestParams)}",
            $"sid={Uri.EscapeDataString(acc.Settings.tempCryptoID)}"
        };
        // Extra parameters are added exactly as given, so callers must pass already encoded
        // key=value pairs.
        parameters.AddRange(additionalParameters);
        string getRequestParameters = parameters.Join('&');

        string requestUrl = $"{ServerUrl}?{getRequestParameters}";
        // HttpClient refuses to send the same HttpRequestMessage twice, so each retry builds a new
        // one.
        HttpRequestMessage CreateRequest()
        {
            HttpRequestMessage request = SFTools.NewBrowserRequest(HttpMethod.Get, requestUrl);
            string? sessionID = acc.SessionID;
            if (!string.IsNullOrEmpty(sessionID))
            {
                request.Headers.Add("PG-Session", sessionID);
            }
            request.Headers.Add("PG-Player", acc.PlayerID.ToString());

            if (command is SFAccountCharLoginCommand loginCommand)
            {
                request.Headers.Add("Accept", "application/json");
                request.Headers.Add("Authorization", "Bearer " + loginCommand.BearerToken);
            }
            return request;
        }

        // Configure HTTP client with current proxy settings (updates when proxy settings change)
        HttpClientHandler.SetProxy();

        // Set before sending, so it holds the URL even when every attempt throws.
        LastSendRequest = requestUrl;
        // Only OperationCanceledException, which includes the five-minute timeout, is swallowed,
        // and only on attempts 1 and 2. On attempt 3 it propagates, and other exceptions propagate
        // at once.
        for (int attempt = 1; attempt <= 3; attempt++)
        {
            try
            {
                // The body is read whatever the HTTP status code, so error responses are returned
                // as strings too.
                return await (await HttpClient.SendAsync(CreateRequest()).ConfigureAwait(false)).Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (attempt < 3)
            {
            }
        }
        return "";
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            // The static client belongs to every instance, so one instance does not dispose it.
            disposedValue = true;
        }
    }
}
