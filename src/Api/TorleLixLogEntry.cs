/*
 * Mirrors a log entry in the shape the API receives. From copies a LogEntry field by field, taking
 * the weight and source as their string forms and the exception as its ToString text or null.
 */
using System.Text.Json.Serialization;
using TorleLix.Common;

namespace TorleLix.Api;

/// <summary>A log entry as the API receives it.</summary>
public sealed class TorleLixLogEntry
{
    [JsonPropertyName("account")]
    public required string Account { get; init; }

    [JsonPropertyName("time")]
    public required DateTime Time { get; init; }

    [JsonPropertyName("weight")]
    public required string Weight { get; init; }

    [JsonPropertyName("source")]
    public required string Source { get; init; }

    [JsonPropertyName("entry")]
    public required string Entry { get; init; }

    [JsonPropertyName("exception")]
    public string? Exception { get; init; }

    /// <summary>
    /// The account identifier is passed in rather than read from the entry; ApiErrorService passes
    /// the entry's Name.
    /// </summary>
    public static TorleLixLogEntry From(string accountIdentifier, LogEntry entry) => new()
    {
        Account = accountIdentifier,
        Time = entry.Time,
        Weight = entry.WeightString,
        Source = entry.SourceString,
        Entry = entry.Entry,
        Exception = entry.Exception?.ToString()
    };
}
