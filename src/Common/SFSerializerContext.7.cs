using System.Text.Json.Serialization;

namespace TorleLix.Common;

internal partial class SFSerializerContext : JsonSerializerContext;
