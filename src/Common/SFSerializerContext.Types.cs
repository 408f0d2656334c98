/*
 * Declares a System.Text.Json source-generation context. The source generator reads each
 * JsonSerializable attribute and emits serialization metadata into the partial class, so the
 * listed API, login, notification and report types can be converted to and from JSON without
 * runtime reflection.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using TorleLix.Api;
using TorleLix.SSO;

namespace TorleLix.Common;

// Only these types, and the types they contain, get generated metadata. Serializing any other type
// through this context fails at runtime, so each new payload type needs its own attribute here.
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
[JsonSerializable(typeof(WebShopRespone))]
[JsonSerializable(typeof(CouponRedeemResponse))]
[JsonSerializable(typeof(ServerListRoot))]
[JsonSerializable(typeof(List<EventSchedule.ScheduledEvent>))]
#pragma warning disable CA1515 // Consider making public types internal
internal partial class SFSerializerContext : JsonSerializerContext;
#pragma warning restore CA1515 // Consider making public types internal
