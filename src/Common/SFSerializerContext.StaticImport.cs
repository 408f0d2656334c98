using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using TorleLix.Api;
using TorleLix.SSO;
using static TorleLix.Common.EventSchedule;

namespace TorleLix.Common;

[JsonSerializable(typeof(Dictionary<string, JsonObject>))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(List<Dictionary<string, string>>))]
[JsonSerializable(typeof(Dictionary<string, JsonArray>))]
[JsonSerializable(typeof(StatusResponse))]
[JsonSerializable(typeof(JsonArray))]
[JsonSerializable(typeof(ErrorReport))]
[JsonSerializable(typeof(ServerErrorReport))]
[JsonSerializable(typeof(TorleLixLogNotification))]
[JsonSerializable(typeof(TorleLixProgressNotification))]
[JsonSerializable(typeof(SfAccountLoginResponse))]
[JsonSerializable(typeof(SfAccountClientCharactersResponse))]
[JsonSerializable(typeof(ScrapBookAdviceArgs))]
[JsonSerializable(typeof(List<ScrapBookAdvice>))]
[JsonSerializable(typeof(SfAccountCredentials))]
[JsonSerializable(typeof(ServerListRoot))]
[JsonSerializable(typeof(WebShopRespone))]
[JsonSerializable(typeof(CouponRedeemResponse))]
[JsonSerializable(typeof(List<ScheduledEvent>))]
internal partial class SFSerializerContext : JsonSerializerContext
{
}
