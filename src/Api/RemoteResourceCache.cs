using TorleLix.Common;

namespace TorleLix.Api;

/// <summary>
/// Fetches resources from the API and keeps the last text that parsed in resources/{name}.json,
/// which stands in when the API can't be reached or sends something unparsable.
/// </summary>
public sealed class RemoteResourceCache
{
    public async Task<T?> UpdateResourceAsync<T>(RemoteResource resource, Func<string, T?> parse, CancellationToken ct = default)
    {
        string file = Path.Combine(AppContext.BaseDirectory, "resources", resource + ".json");
        try
        {
            string raw = await TorleLixApiClient.Http.GetStringAsync("resources/" + resource, ct).ConfigureAwait(false);
            if (parse(raw) is { } fresh)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                await File.WriteAllTextAsync(file, raw, ct).ConfigureAwait(false);
                return fresh;
            }
        }
        catch (Exception e) when (!ct.IsCancellationRequested)
        {
            Log.GeneralLog.Warn($"Could not update resource {resource}", LogSource.Core, e);
        }

        return File.Exists(file) ? parse(await File.ReadAllTextAsync(file, ct).ConfigureAwait(false)) : default;
    }
}
