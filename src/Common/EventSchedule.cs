/*
 * Downloads the event schedule as JSON from a fixed endpoint, keeps it in a static list and
 * answers which scheduled event with a given bonus starts next. UpdateEvents loops until it gets a
 * non-null list, waiting five minutes before every retry, so its task does not complete while the
 * endpoint stays unreachable. Until a download succeeds, Events stays empty or keeps the list from
 * the previous call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace TorleLix.Common;

public static class EventSchedule
{
    /// <summary>
    /// One shared client for every call; a request still pending after 15 seconds throws and is
    /// retried like any other failure.
    /// </summary>
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };
    private const string EventApiUrl = "https://events-api.example/get_event_schedule";

    /// <summary>
    /// Replaced as a whole, never edited, so a reader holds either the old list or the new one.
    /// </summary>
    internal static List<ScheduledEvent> Events = [];

    public record ScheduledEvent(
        [property: System.Text.Json.Serialization.JsonPropertyName("name")]
        string Name,
        [property: System.Text.Json.Serialization.JsonPropertyName("start_date")]
        DateTime StartDate,
        [property: System.Text.Json.Serialization.JsonPropertyName("end_date")]
        DateTime EndDate,
        [property: System.Text.Json.Serialization.JsonPropertyName("bonuses")]
        List<EventEffect> Bonuses
    );

    public static async Task UpdateEvents()
    {
        for (var isFirstTry = true;; isFirstTry = false)
        {
            // only slow down on failure
            if (!isFirstTry)
            {
                await Task.Delay(TimeSpan.FromMinutes(5));
            }
            try
            {
                var dataJson = await _httpClient.GetStringAsync(EventApiUrl);
                // Uses the source-generated serializer context; a JSON literal null gives a null
                // result, which is retried instead of stored.
                var result = JsonSerializer.Deserialize<List<ScheduledEvent>>(dataJson, SFSerializerContext.Default.ListScheduledEvent);
                if (result == null)
                {
                    Log.GeneralLog.Warn($"Invalid API schedule: {dataJson}.", LogSource.Core);
                    continue;
                }
                Events = result;
                return;
            }
            catch (Exception e)
            {
                Log.GeneralLog.Warn("Event schedule fetch failed.", LogSource.Core, e);
            }
        }
    }
    public static ScheduledEvent? GetNextEvent(EventEffect eventType, DateTime now)
    {
        // Only events starting strictly after now count, so one already running is skipped;
        // returns null when none matches.
        return Events.Where(e => e.Bonuses.Contains(eventType) && e.StartDate > now).MinBy(e => e.StartDate);
    }
}
