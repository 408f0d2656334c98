using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using TorleLix.Common;

namespace TorleLix.Api;

/// <summary>
/// HTTP access to the maker's API under its one base address, through the PROXY setting. Paths:
/// GET resources/{RemoteResource}, POST mail/log, POST mail/progress, POST errors/exception,
/// POST errors/server, GET updates/latest?channel=&amp;binary=, GET updates/download?version=&amp;binary=.
/// </summary>
public static class TorleLixApiClient
{
    public const string BaseAddress = "https://api.torlelix.example/";

    private static readonly Lazy<HttpClient> _http = new(() =>
    {
        HttpClientHandler handler = new();
        handler.SetProxy();
        return new HttpClient(handler) { BaseAddress = new Uri(BaseAddress), Timeout = TimeSpan.FromSeconds(30) };
    });

    internal static HttpClient Http => _http.Value;

    /// <summary>The parsed value, or null (logged) when the text is no valid JSON of that type.</summary>
    public static T? TryParse<T>(string raw, JsonTypeInfo<T> info)
    {
        try
        {
            return JsonSerializer.Deserialize(raw, info);
        }
        catch (JsonException e)
        {
            Log.GeneralLog.Warn($"Invalid API answer for {typeof(T).Name}", LogSource.Core, e);
            return default;
        }
    }

    /// <summary>Throws when the API does not accept the value.</summary>
    internal static async Task PostAsync<T>(string path, T value, JsonTypeInfo<T> info)
    {
        using HttpResponseMessage response = await Http.PostAsync(path, JsonContent.Create(value, info)).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }
}
