/*
 * Adds the per-account progress array to the shared receiver, HWID, version and language fields.
 */
using System.Text.Json.Serialization;

namespace TorleLix.Api;

/// <summary>The daily progress mail.</summary>
public sealed class TorleLixProgressNotification : TorleLixNotification
{
    [JsonPropertyName("accounts")]
    public required TorleLixAccountProgress[] Accounts { get; init; }
}
