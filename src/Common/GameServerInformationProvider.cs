/*
 * Caches the game server information and turns a JSON configuration into a list of game servers.
 * The ServerInformation getter loads the data on first access under a lock and keeps it until
 * ResetServers clears it. ParseServerList is a separate helper that reports any failure as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TorleLix.Utilities;

namespace TorleLix.Common;

public class GameServerInformationProvider
{
    private static ServerInformation _serverInformation;

    public static ServerInformation? ServerInformation
    {
        get
        {
            // Locks on a string literal, with the null check and load inside the lock, so
            // concurrent first reads load only once.
            lock ("_serverInformation")
            {
                if (_serverInformation is null)
                {
                    try
                    {
                        _serverInformation = ServerList.GetServerInformation();
                    }
                    catch (Exception e)
                    {
                        Log.GeneralLog.writeLog(e);
                        // A failed load leaves the cache null, so the next read tries again.
                        _serverInformation = null;
                    }
                }

                return _serverInformation;
            }
        }
    }

    public static void ResetServers()
    {
        // Clears without taking the lock; the next read reloads.
        _serverInformation = null;
    }

    internal static List<Utilities.GameServerInformation>? ParseServerList(string sfgameConfig)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(sfgameConfig);

            // Navigate to the "servers" array in the JSON
            JsonElement root = document.RootElement;
            // A document without a servers property yields null rather than an empty list.
            if (!root.TryGetProperty("servers", out JsonElement serversElement)) return null;

            List<ServerCountry> enums = Enum.GetValues<ServerCountry>().ToList();
            var result = new List<Utilities.GameServerInformation>();
            // Iterate over each server object in the "servers" array
            foreach (JsonElement serverElement in serversElement.EnumerateArray())
            {
                // c, i and d are required: a missing one throws, and the catch below turns the
                // whole result into null. An unknown country code falls back to
                // default(ServerCountry).
                string countryCode = serverElement.GetProperty("c").GetString();
                ServerCountry country = enums.FirstOrDefault(s => s.GetCountryCode() == countryCode);
                // Optional fields fall back: md to an empty string, m to default DateTime when
                // missing or not a date, and t to ServerType.Normal.
                result.Add(new Utilities.GameServerInformation(serverElement.GetProperty("i").GetInt32(),
                    serverElement.GetProperty("d").GetString(), country,
                    serverElement.TryGetProperty("md", out var md) ? md.GetString() ?? string.Empty : string.Empty,
                    serverElement.TryGetProperty("m", out var m) && m.TryGetDateTime(out var m2) ? m2 : default,
                    serverElement.TryGetProperty("t", out var t) ? (ServerType)t.GetInt32() : ServerType.Normal));
            }

            return result;
        }
        catch (Exception e)
        {
            Log.GeneralLog.Error($"Could not parse server list: {e}", LogSource.Core);
            return null;
        }
    }
}
#nullable disable
