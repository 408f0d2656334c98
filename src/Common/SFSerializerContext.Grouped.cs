#pragma warning disable CS8618
#pragma warning disable IL3050
#pragma warning disable IL2026

using TorleLix.Api;
using TorleLix.Common;
using TorleLix.SSO;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace TorleLix.Common
{
    // Dictionary Stuff
    [JsonSerializable(typeof(Dictionary<string, JsonObject>))]
    [JsonSerializable(typeof(Dictionary<string, string>))]
    [JsonSerializable(typeof(List<Dictionary<string, string>>))]
    [JsonSerializable(typeof(Dictionary<string, JsonArray>))]

    // API Types
    [JsonSerializable(typeof(StatusResponse))]
    [JsonSerializable(typeof(JsonArray))]
    [JsonSerializable(typeof(TorleLix.Api.ErrorReport))]
    [JsonSerializable(typeof(TorleLix.Api.ServerErrorReport))]
    [JsonSerializable(typeof(TorleLix.Api.TorleLixLogNotification))]
    [JsonSerializable(typeof(TorleLix.Api.TorleLixProgressNotification))]

    // SSO Auth Stuff
    [JsonSerializable(typeof(SfAccountLoginResponse))]
    [JsonSerializable(typeof(SfAccountClientCharactersResponse))]

    // ScrapBookAdvice
    [JsonSerializable(typeof(ScrapBookAdviceArgs))]
    [JsonSerializable(typeof(List<ScrapBookAdvice>))]

    [JsonSerializable(typeof(SfAccountCredentials))]
    [JsonSerializable(typeof(WebShopRespone))]
    [JsonSerializable(typeof(CouponRedeemResponse))]
    [JsonSerializable(typeof(ServerListRoot))]
    [JsonSerializable(typeof(List<EventSchedule.ScheduledEvent>))]
    internal partial class SFSerializerContext : JsonSerializerContext
    {
    }
}
