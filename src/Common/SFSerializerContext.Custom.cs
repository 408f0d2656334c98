using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace TorleLix.Common;

[JsonSerializable(typeof(Dictionary<string, JsonObject>))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(List<Dictionary<string, string>>))]
[JsonSerializable(typeof(Dictionary<string, JsonArray>))]
[JsonSerializable(typeof(TorleLix.Api.StatusResponse))]
[JsonSerializable(typeof(JsonArray))]
[JsonSerializable(typeof(TorleLix.Api.ErrorReport))]
[JsonSerializable(typeof(TorleLix.Api.ServerErrorReport))]
[JsonSerializable(typeof(TorleLix.Api.TorleLixLogNotification))]
[JsonSerializable(typeof(TorleLix.Api.TorleLixProgressNotification))]
[JsonSerializable(typeof(TorleLix.SSO.SfAccountLoginResponse))]
[JsonSerializable(typeof(TorleLix.SSO.SfAccountClientCharactersResponse))]
[JsonSerializable(typeof(TorleLix.Api.ScrapBookAdviceArgs))]
[JsonSerializable(typeof(List<TorleLix.Api.ScrapBookAdvice>))]
[JsonSerializable(typeof(TorleLix.SSO.SfAccountCredentials))]
[JsonSerializable(typeof(WebShopRespone))]
[JsonSerializable(typeof(CouponRedeemResponse))]
[JsonSerializable(typeof(ServerListRoot))]
[JsonSerializable(typeof(List<EventSchedule.ScheduledEvent>))]
internal partial class SFSerializerContext : System.Text.Json.Serialization.JsonSerializerContext;
