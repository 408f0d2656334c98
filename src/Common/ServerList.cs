/*
 * Loads the game server list once, caches it and builds id and domain lookups from it.
 * GetServerInformation blocks on the resource update while holding a lock, so the first caller
 * waits for the download and the parse. Later callers get the cached object until ResetServers
 * clears it.
 */
using System.Text.Json.Serialization;
using TorleLix.Api;
using System.Threading;
using System.Text.Json;

namespace TorleLix.Common;

public class ServerList
{
    private static readonly Lock SyncLock = new();
    private static ServerInformation serverList;

    public static ServerInformation GetServerInformation()
    {
        lock (SyncLock)
        {
            if (serverList != null)
            {
                return serverList;
            }
            try
            {
                // Blocks on the async update and passes ParseServerList as the parser. A null
                // result becomes an exception that is logged and rethrown, which leaves the cache
                // empty so the next call tries again.
                var sfgameConfig = TorleLixApi.Resources.UpdateResourceAsync(RemoteResource.sf_data, ParseServerList).Result;
                if (sfgameConfig == null)
                    throw new Exception("Could not parse sf config");
                serverList = new(sfgameConfig);
                return serverList;
            }
            catch (Exception exception)
            {
                Log.GeneralLog.writeLog(exception);
                throw;
            }
        }
    }

    public static void ResetServers()
    {
        // Not taken under SyncLock; the next GetServerInformation call reloads the list.
        serverList = null;
    }

    /// <summary>
    /// Returns null instead of throwing when the JSON is malformed or has no servers array; a null
    /// input is also caught and yields null.
    /// </summary>
    internal static List<GameServerInformation> ParseServerList(string? sfgameConfig)
    {
        try
        {
            var data = JsonSerializer.Deserialize(sfgameConfig ?? "", SFSerializerContext.Default.ServerListRoot);
            return data?.Servers;
        }
        catch (Exception e)
        {
            Log.GeneralLog.Error($"Could not parse server list: {e}");
            return null;
        }
    }
}

public class ServerInformation
{
    public Dictionary<int, string> IdToUrl = [];
    public List<GameServerInformation> All;

    public Dictionary<string, int> UrlToId = [];

    /// <summary>
    /// Later entries with the same id or domain overwrite earlier ones in the maps, while All keeps
    /// every entry.
    /// </summary>
    public ServerInformation(List<GameServerInformation> all)
    {
        All = all;
        foreach (var srv in All)
        {
            IdToUrl[srv.Id] = srv.Domain;
            UrlToId[srv.Domain] = srv.Id;
        }
    }
}
