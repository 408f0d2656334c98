using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using TorleLix.Api;
using TorleLix.SSO;
using EventSchedule;

#nullable disable annotations

namespace TorleLix.Common
{
    internal partial class SFSerializerContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Public typed accessor for serializing a whole batch of log entries with this context.
        /// </summary>
        public JsonTypeInfo<global::TorleLix.Api.TorleLixLogEntry[]> TorleLixLogEntryArray
        {
            // The first read resolves through Options and caches the result in the field. The cast
            // holds only while Options hands back the typed info for this array type.
            get => _TorleLixLogEntryArray ??= (JsonTypeInfo<global::TorleLix.Api.TorleLixLogEntry[]>)Options.GetTypeInfo(typeof(global::TorleLix.Api.TorleLixLogEntry[]));
        }

        /// <summary>
        /// Builds metadata for the six TorleLixLogEntry properties. Each index must stay in step with
        /// the JSON names written by TorleLixLogEntrySerializeHandler, which writes the same six keys
        /// in the same order.
        /// </summary>
        private static JsonPropertyInfo[] TorleLixLogEntryPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[6];

            // Every Setter in this table throws because the properties are init-only. Incoming
            // values can only land through the constructor parameter metadata marked
            // IsMemberInitializer, never through property assignment.
            JsonPropertyInfoValues<string> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixLogEntry),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixLogEntry)obj).Account,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Account",
                JsonPropertyName = "account",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogEntry).GetProperty("Account", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Marks Account as non-nullable both ways. When the options respect nullable
            // annotations, a null here is rejected by metadata-driven reads and writes.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<DateTime> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixLogEntry),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixLogEntry)obj).Time,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Time",
                JsonPropertyName = "time",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogEntry).GetProperty("Time", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(DateTime), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<DateTime>(options, info1);

            JsonPropertyInfoValues<string> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixLogEntry),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixLogEntry)obj).Weight,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Weight",
                JsonPropertyName = "weight",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogEntry).GetProperty("Weight", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            JsonPropertyInfoValues<string> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixLogEntry),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixLogEntry)obj).Source,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Source",
                JsonPropertyName = "source",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogEntry).GetProperty("Source", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            JsonPropertyInfoValues<string> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixLogEntry),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixLogEntry)obj).Entry,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Entry",
                JsonPropertyName = "entry",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogEntry).GetProperty("Entry", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            JsonPropertyInfoValues<string> info5 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixLogEntry),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixLogEntry)obj).Exception,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Exception",
                JsonPropertyName = "exception",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogEntry).GetProperty("Exception", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Exception is the only string left without the non-nullable marks, so it may be null
            // in both directions.
            properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            return properties;
        }

        private void TorleLixLogEntrySerializeHandler(Utf8JsonWriter writer, global::TorleLix.Api.TorleLixLogEntry value)
        {
            // A null entry is written as the JSON null literal rather than skipped. This keeps the
            // element count of an enclosing array unchanged.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_account, value.Account);
            // A DateTime is written as an ISO 8601 string. An offset or Z suffix appears only when
            // the value's Kind carries one.
            writer.WriteString(PropName_time, value.Time);
            // A null string passed to WriteString comes out as JSON null. This writer does no
            // nullability check of its own.
            writer.WriteString(PropName_weight, value.Weight);
            writer.WriteString(PropName_source, value.Source);
            writer.WriteString(PropName_entry, value.Entry);

            // The exception key is always emitted and becomes null when there is no exception
            // text. Receivers therefore always see all six keys.
            writer.WriteString(PropName_exception, value.Exception);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Each Name must equal the property name so incoming JSON members bind to the right slot.
        /// Position gives the index in the argument array. IsMemberInitializer means the value is
        /// assigned in an object initializer, not passed to a real constructor parameter.
        /// </summary>
        private static JsonParameterInfoValues[] TorleLixLogEntryCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Name is matched against the CLR property name, "Account", not the JSON name
                // "account".
                Name = "Account",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Time",
                ParameterType = typeof(DateTime),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Weight",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Source",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Entry",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Exception",
                ParameterType = typeof(string),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// If the options carry a custom converter for this array type, that converter's info is
        /// used and the generated array metadata below is skipped.
        /// </summary>
        private JsonTypeInfo<global::TorleLix.Api.TorleLixLogEntry[]> Create_TorleLixLogEntryArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TorleLix.Api.TorleLixLogEntry[]>(options, out JsonTypeInfo<global::TorleLix.Api.TorleLixLogEntry[]> jsonTypeInfo))
            {
                // No ObjectCreator is given because the library builds the array itself when
                // reading.
                JsonCollectionInfoValues<global::TorleLix.Api.TorleLixLogEntry[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = TorleLixLogEntryArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::TorleLix.Api.TorleLixLogEntry>(options, collectionInfo);
                // Null means number handling falls back to whatever the options specify.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both paths so the type info is tied back to this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Elements go through TorleLixLogEntrySerializeHandler directly, so each one gets the fixed
        /// six-field layout. A null element comes out as JSON null in its position.
        /// </summary>
        private void TorleLixLogEntryArraySerializeHandler(Utf8JsonWriter writer, global::TorleLix.Api.TorleLixLogEntry[] value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // An empty array writes just [].
            for (int i = 0; i < value.Length; i++)
            {
                TorleLixLogEntrySerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<global::TorleLix.Api.TorleLixLogNotification> TorleLixLogNotification
        {
            // Cached on first use the same way as TorleLixLogEntryArray.
            get => _TorleLixLogNotification ??= (JsonTypeInfo<global::TorleLix.Api.TorleLixLogNotification>)Options.GetTypeInfo(typeof(global::TorleLix.Api.TorleLixLogNotification));
        }

        /// <summary>
        /// Same pattern as the array info: a runtime custom converter on the options wins over the
        /// generated metadata, and OriginatingResolver is set either way.
        /// </summary>
        private JsonTypeInfo<global::TorleLix.Api.TorleLixLogNotification> Create_TorleLixLogNotification(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::TorleLix.Api.TorleLixLogNotification>(options, out JsonTypeInfo<global::TorleLix.Api.TorleLixLogNotification> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::TorleLix.Api.TorleLixLogNotification> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::TorleLix.Api.TorleLixLogNotification() {Entries = (global::TorleLix.Api.TorleLixLogEntry[])args[0], Receiver = (string)args[1], HWID = (string)args[2], Version = (string)args[3], Language = (string)args[4]},
                    PropertyMetadataInitializer = _ => TorleLixLogNotificationPropInit(options),
                    ConstructorParameterMetadataInitializer = TorleLixLogNotificationCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogNotification).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = TorleLixLogNotificationSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::TorleLix.Api.TorleLixLogNotification>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] TorleLixLogNotificationPropInit(JsonSerializerOptions options)
        {
            // Five slots hold one member declared on TorleLixLogNotification itself, Entries, and
            // four inherited from TorleLixNotification.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            JsonPropertyInfoValues<global::TorleLix.Api.TorleLixLogEntry[]> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixLogNotification),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixLogNotification)obj).Entries,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Entries",
                JsonPropertyName = "entries",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixLogNotification).GetProperty("Entries", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(global::TorleLix.Api.TorleLixLogEntry[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::TorleLix.Api.TorleLixLogEntry[]>(options, info0);
            // Entries is marked non-nullable, yet the fast-path handler still writes "entries":
            // null when the array is null.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Receiver, HWID, Version and Language are declared on the base type
            // TorleLixNotification. The getter therefore casts to the base, and the attribute lookup
            // searches the base rather than TorleLixLogNotification.
            JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixNotification),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixNotification)obj).Receiver,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Receiver",
                JsonPropertyName = "receiver",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixNotification).GetProperty("Receiver", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            JsonPropertyInfoValues<string> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixNotification),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixNotification)obj).HWID,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HWID",
                JsonPropertyName = "hwid",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixNotification).GetProperty("HWID", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            JsonPropertyInfoValues<string> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixNotification),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixNotification)obj).Version,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = "version",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixNotification).GetProperty("Version", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            JsonPropertyInfoValues<string> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::TorleLix.Api.TorleLixNotification),
                Converter = null,
                Getter = static obj => ((global::TorleLix.Api.TorleLixNotification)obj).Language,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Language",
                JsonPropertyName = "language",
                AttributeProviderFactory = static () => typeof(global::TorleLix.Api.TorleLixNotification).GetProperty("Language", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes the fixed key order entries, receiver, hwid, version, language. A null
        /// notification becomes the JSON null literal.
        /// </summary>
        private void TorleLixLogNotificationSerializeHandler(Utf8JsonWriter writer, global::TorleLix.Api.TorleLixLogNotification value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The property name is written first, then the array handler writes the value. A null
            // Entries yields "entries": null and an empty one yields "entries": [].
            writer.WritePropertyName(PropName_entries);
            TorleLixLogEntryArraySerializeHandler(writer, value.Entries);

            writer.WriteString(PropName_receiver, value.Receiver);
            writer.WriteString(PropName_hwid, value.HWID);
            writer.WriteString(PropName_version, value.Version);
            writer.WriteString(PropName_language, value.Language);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The order here fixes the args indices read by the creator in
        /// Create_TorleLixLogNotification.
        /// </summary>
        private static JsonParameterInfoValues[] TorleLixLogNotificationCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Entries",
                ParameterType = typeof(global::TorleLix.Api.TorleLixLogEntry[]),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Receiver",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HWID",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Version",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Language",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Cached typed accessor for progress notifications, resolved through Options on first
        /// read.
        /// </summary>
        public JsonTypeInfo<global::TorleLix.Api.TorleLixProgressNotification> TorleLixProgressNotification
        {
            get => _TorleLixProgressNotification ??= (JsonTypeInfo<global::TorleLix.Api.TorleLixProgressNotification>)Options.GetTypeInfo(typeof(global::TorleLix.Api.TorleLixProgressNotification));
        }
    }
}

#nullable restore
