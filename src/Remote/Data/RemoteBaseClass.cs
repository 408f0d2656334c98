using TorleLix.Common;
using System.Drawing.Imaging;
using System.Globalization;
using System.ServiceModel;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TorleLix.Remote.Data
{
	/// <summary>
	/// Represend the base class of all objects returned by the TorleLixServer
	/// </summary>
	/// <remarks>Creates a new instance with the given Tag. The provided tag is not checked for correctness.</remarks>
	/// <param name="classname">Tage is a fixed property returned by the TorleLix.Remote server. It will be returned for all objects and shows the object type</param>
	[Serializable]
	public abstract class RemoteBaseClass : BaseClass
	{
		/// <summary>
		/// remote API version, increased whenever the remote protocol changes. Kept separate from the bot version
		/// so both sides can compare it without being confused by unrelated core updates
		/// </summary>
		public const int INTERFACE_VERSION = 3;

		/// <summary>
		/// The default image format to use when transferring images to the client
		/// </summary>
		public static readonly ImageFormat IMAGE_FORMAT = ImageFormat.Jpeg;

		/// <summary>
		/// Creates a new instance with the given Tag. The provided tag is not checked for correctness.
		/// </summary>
		/// <param name="classname">
		/// Tage is a fixed property returned by the TorleLix.Remote server. It will be returned for all objects and shows the object type
		/// </param>
		protected RemoteBaseClass(string classname) : base(classname) { }

		/// <summary>
		/// Only the first character changes, so "WinChancePercent" becomes "winChancePercent". Null
		/// and empty input come back unchanged.
		/// </summary>
		private static string ToLowerCamelCase(string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;

			if (input.Length == 1)
				return input.ToLower();

			return input.Substring(0, 1).ToLower() + input.Substring(1);
		}

		/// <summary>
		/// Inverse of ToLowerCamelCase, used to find a property from a JSON key: "opponent" finds
		/// Opponent. This relies on property names starting with an upper-case letter.
		/// </summary>
		private static string ToUpperCamelCase(string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;

			if (input.Length == 1)
				return input.ToUpper();

			return input.Substring(0, 1).ToUpper() + input.Substring(1);
		}

		/// <summary>
		/// Recursive converter. headonly drops DataMember(false) properties at every depth. Nested
		/// values are allowed to be bare JSON values, while a top-level scalar is wrapped as
		/// {"data": ...} unless singleValueAllowed is set.
		/// </summary>
		private static JsonNode SerializeInternal(object source, bool headonly, bool singleValueAllowed = false)
		{
			// A char is sent as a one-letter string.
			if (source is char)
				source = source.ToString()!;

			if (source is RemoteBaseClass) 
			{ 
				var root = new JsonObject();

				// Only properties with DataMember are written. RequiresAdmin ones are written only
				// for an admin login.
				foreach (var p in source.GetType().GetProperties())
				{
					bool serialize = false;
					bool requireadmin = false;

					foreach (var attribute in Attribute.GetCustomAttributes(p))
					{
						if (attribute is DataMemberAttribute)
						{
							if ((attribute as DataMemberAttribute)!.Head || !headonly)
								serialize = true;
						}

						if (attribute is RequiresAdminAttribute)
						{
							requireadmin = true;
						}
					}

					if (serialize)
					{
						if (!requireadmin || RequestInformation.AdminLogin)
						{
							var obj = p.GetValue(source, null);

							// Null properties are left out entirely, so clients must read a
							// missing key as null.
							if (obj != null)
								root[ToLowerCamelCase(p.Name)] = SerializeInternal(obj, headonly, true);
						}
					}
				}

				return root;
			}
			else
				if (source is System.Collections.IEnumerable enumsource && !(source is string))
					{
						// KeyValuePair<,> is how a dictionary arrives here, since dictionaries are enumerable to IEnumerable too.
						// Record them as one single-key object each pair, instead of trying to cast a KeyValuePair alone to a json value.
						System.Collections.IEnumerable dictionarysource = enumsource;

						// The first non-null item decides whether the whole collection is written
						// as key/value pairs. An empty or all-null collection becomes [].
						object? firstitem = dictionarysource.Cast<object?>().Where(o => o != null).FirstOrDefault();
						System.Reflection.PropertyInfo? kp = null;
						System.Reflection.PropertyInfo? vp = null;
						var isdictionary = false;

						if (firstitem != null)
						{
							Type it = firstitem.GetType();
							if (it.IsGenericType && it.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
							{
								isdictionary = true;
								kp = it.GetProperty("Key");
								vp = it.GetProperty("Value");
							}
						}

						var array = new JsonArray();

						foreach (var o in dictionarysource)
						{
							// Null items are skipped, so the array can be shorter than the source.
							if (o != null)
							{
								if (o is RemoteBaseClass)
									array.Add(SerializeInternal(o, headonly, true));
								else if (isdictionary)
								{
									var pair = new JsonObject();

									// Keys are written through ToString, so an enum key appears by
									// its name, as [{"Key": value}, ...]. DeserializeInternal
									// expects this same shape back.
									pair[kp!.GetValue(o, null)!.ToString()] = SerializeInternal(vp!.GetValue(o, null)!, headonly, true);
									array.Add(pair);
								}
								else
									array.Add(JsonValue.Create(SanitizeForJson(o)));
							}
						}

						return array;
					}
					else
						if (source is System.Drawing.Image i)
						{
							// Images are sent as JPEG bytes in base64, together with byte size and
							// pixel dimensions.
							MemoryStream streamBitmap = new MemoryStream();

							i.Save(streamBitmap, IMAGE_FORMAT);

							return new JsonObject
							{
								{ "format", IMAGE_FORMAT.GetType().Name },
								{ "height", i.Height },
								{ "width", i.Width },
								{ "size", streamBitmap.Length },
								{ "data", Convert.ToBase64String(streamBitmap.ToArray()) }
							};
						}
						else
							if (source != null)
							{
								// A null source ends up as {"error": "Nothing to return"}, which
								// is what the default HttpPost reply carries.
								if (singleValueAllowed)
									return JsonValue.Create(SanitizeForJson(source));
								else
									return new JsonObject { { "data", JsonValue.Create(SanitizeForJson(source)) } };
							}
							else
								return new JsonObject { { "error", "Nothing to return" } };
		}

		/// <summary>
		/// System.Text.Json refuses to record NaN or infinity, and would otherwise fail the whole serialize,
		/// leaving the client with nothing but an anonymous internal server error.
		/// </summary>
		private static object SanitizeForJson(object source)
		{
			// NaN and infinity become 0, so a client cannot tell them from a real zero.
			return source switch
			{
				double d when double.IsNaN(d) || double.IsInfinity(d) => 0d,
				float f when float.IsNaN(f) || float.IsInfinity(f) => 0f,
				_ => source,
			};
		}

		/// <summary>
		/// A helper class which serializes an object/class into a JSON object for transmission to the remote BotRemote client
		/// </summary>
		/// <param name="o">The object/class to serialize</param>
		/// <param name="headonly">If true, Head=true entries of the object are returned. If false, all entries end up in the returned json</param>
		/// <returns></returns>
		public static string Serialize(object? o, bool headonly = false, bool singleValueAllowed = false)
		{
			// Envelope shape: {"responseMeta": {...}, "requestMeta": {...}, "response": ...}.
			var response = SerializeInternal(o, headonly, singleValueAllowed);

			var root = new JsonObject();
			var meta = new JsonObject();
			var response_meta = new JsonObject();

			root["responseMeta"] = response_meta;
			root["requestMeta"] = meta;
			root["response"] = response;

			// Only these stay as plain fields next to "response": the raw request method/url and the talk version.
			// Anything else geared at a consumer belongs nested under responseMeta.
			meta["requestMethod"] = RequestInformation.Method.ToString();
			meta["requestUrl"] = RequestInformation.RawUrl;
			response_meta["interfaceVersion"] = INTERFACE_VERSION;
			response_meta["botVersion"] = BaseProgram.GetFileVersion();

			// responseType is the exception's own Type for a RemoteException. When the response is
			// not an object it is the node type name (JsonArray, JsonValue). Otherwise it is the
			// runtime type name of o, or null when o is null.
			var typeName = (o is RemoteException remote_exception
				? remote_exception.Type
				: !(response is JsonObject) ? response.GetType().Name : (o?.GetType().Name));
			response_meta["responseType"] = typeName;

			// Indented output only when RemoteDebug is on.
			var jo = new JsonSerializerOptions { WriteIndented = GlobalSettings.Settings.RemoteDebug };

			return JsonSerializer.Serialize(root, jo);
		}

		/// <summary>
		/// A helper class which de-serializes a class of the specified type from data
		/// </summary>
		/// <param name="data">The data (JSON) to process</param>
		/// <param name="target">The object type to parse the data for</param>
		/// <returns>The deserialized object</returns>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="BadRequestException">When the data is valid json but does not fit the type, for example an enum holding no such value</exception>
		private static object? DeserializeInternal(JsonNode token, Type target)
		{
			// Check if the target type is derived from RemoteBaseClass, if this is the case, use it as parent and deserialize it accordingly
			if (typeof(RemoteBaseClass).IsAssignableFrom(target))
			{
				if (token is JsonObject str)
				{
					// Needs a public parameterless constructor, which is why each data class
					// declares one. JSON keys with no matching property, or without DataMember,
					// are ignored. Properties absent from the JSON keep their constructor
					// defaults.
					var result = Activator.CreateInstance(target);

					foreach (var subvalue in str.AsObject())
					{
						var finalTarget = target.GetProperty(ToUpperCamelCase(subvalue.Key));

						if (finalTarget != null)
						{
							if (Attribute.GetCustomAttributes(finalTarget).OfType<DataMemberAttribute>().Any())
							{
								// An explicit JSON null arrives here as a null token and yields
								// null.
								finalTarget.SetValue(result, DeserializeInternal(subvalue.Value, finalTarget.PropertyType));
							}
						}
					}

					return result;
				}
			}

			// If it's not a RemoteBaseClass object, but some generic I/O class, then return it as such
			if (typeof(System.Collections.IEnumerable).IsAssignableFrom(target) && !typeof(string).IsAssignableFrom(target))
			{
				if (token is JsonArray str)
				{
					// Items are collected first because the array length must be known before it
					// can be created.
					if (target.IsArray)
					{
						var subTarget = target.GetElementType()!;
						var buffer = new List<object?>();
						foreach (var subvalue in str)
						{
							buffer.Add(DeserializeInternal(subvalue!, subTarget));
						}

						var result = (Array)Activator.CreateInstance(target, buffer.Count)!;
						for (int i = 0; i<buffer.Count; i++)
						{
							result.SetValue(buffer[i], i);
						}
						
						return result;
					}
					else
					if (target.GetGenericArguments().Length == 1)
					{
						// One generic argument is treated as a list type with a parameterless
						// constructor implementing IList, such as List<int>.
						var subTarget = target.GetGenericArguments()[0];
						var buffer = new List<object?>();
						foreach (var subvalue in str)
						{
							buffer.Add(DeserializeInternal(subvalue!, subTarget));
						}

						var result = (System.Collections.IList)Activator.CreateInstance(target)!;
						for (int i = 0; i<buffer.Count ; i++)
						{
							result.Add(buffer[i]);
						}
						return result;
					}
					else
					if (target.GetGenericArguments().Length == 2)
					{
						// Two generic arguments are treated as a dictionary in the shape Serialize
						// writes: [{"key": value}, ...]. Only the first key of each object is
						// read, and a repeated key throws from Dictionary.Add.
						var subTargetIndex = target.GetGenericArguments()[0];
						var subTargetValue = target.GetGenericArguments()[1];
						var buffer = new Dictionary<object, object?>();
						foreach (var subvalue in str)
						{
							var keyvalue = subvalue!.AsObject().First();
							buffer.Add(DeserializeInternal(JsonValue.Create(keyvalue.Key), subTargetIndex)!, DeserializeInternal(keyvalue.Value!, subTargetValue));
						}

						var result = (System.Collections.IDictionary)Activator.CreateInstance(target)!;
						foreach (var val in buffer)
						{
							result.Add(val.Key, val.Value);
						}

						return result;
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
			}

			// Finally if it's a plain json value, return it as a direct value
			if (token is JsonValue jsonValue)
			{
				// Enums go through ParseEnum so that both names and numbers are accepted.
				if (target.IsEnum)
					return ParseEnum(jsonValue.ToString(), target);

				// Conversion goes through the text form, so both "12" and 12 convert to an int.
				return ConvertValue(jsonValue.ToString(), target);
			}

			// A token whose shape fits none of the cases above yields null instead of throwing.
			return null;
		}

		/// <summary>
		/// Converts a (JSON) text value to the target scalar type, turning a bad value into a BadRequestException instead of an
		/// InternalServerError thrown deep inside, which the client could never have caused and could do nothing about
		/// </summary>
		private static object? ConvertValue(string text, Type target)
		{
			try
			{
				return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
			{
				throw new BadRequestException($"'{text}' is not a valid {target.Name}");
			}
		}

		/// <summary>
		/// Converts a (JSON) text value to such an enum. The core generally keeps numeric codes and names both, and the game server
		/// often hands one over as a number in text form, so a number is accepted too, not just a name
		/// </summary>
		private static object? ParseEnum(string text, Type target)
		{
			// TryParse accepts names case-insensitively as well as numeric text. IsDefined then
			// rejects a number with no member, such as "999", unless the enum is Flags, where
			// combined values pass.
			if (Enum.TryParse(target, text, true, out var value) &&
				(Enum.IsDefined(target, value) || target.IsDefined(typeof(FlagsAttribute), false)))
				return value;

			throw new BadRequestException($"'{text}' is not a valid {target.Name}");
		}

		/// <summary>
		/// A helper class which de-serializes a class of the specified type from data
		/// </summary>
		/// <param name="data">The data (JSON) to process</param>
		/// <returns>The deserialized object</returns>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="BadRequestException">When the data is valid json but does not fit the type, for example an enum holding no such value</exception>
		public static object? Deserialize(string data, Type target)
		{
			// Malformed text throws JsonException from JsonNode.Parse.
			return DeserializeInternal(JsonNode.Parse(data)!, target);
		}

		/// <summary>
		/// A helper class which de-serializes a class of the specified type from data
		/// </summary>
		public static T? Deserialize<T>(string data)
		{
			return (T?)Deserialize(data, typeof(T));
		}

		#region HTTP Interfaces

		/// <summary>
		/// Method to describe the current object
		/// </summary>
		/// <returns>A string containing a JSON description of the object</returns>
		[Comment("Method to describe the current object")]
		[OperationContract]
		public string HttpOptions(string json, string propertyName, string propertyIndex)
		{
			// The description is built from attributes only: RemoteAccess methods (OPTIONS added
			// to them), the class Comment and RequiresAdmin. Without RemoteAccess,
			// supportedMethods stays empty.
			HttpMethod allowedMethods = HttpMethod.NONE;
			string comment = "";
			bool requireadmin = false;

			foreach (var attribute in GetType().GetCustomAttributes(true))
			{
				if (attribute is RemoteAccessAttribute ra)
					allowedMethods = ra.AllowedMethods | HttpMethod.OPTIONS;

				if (attribute is CommentAttribute com)
					comment = com.Text;

				if (attribute is RequiresAdminAttribute)
					requireadmin = true;
			}

			var data = new JsonObject
			{
				{ "version", INTERFACE_VERSION },
				{ "requestUrl", RequestInformation.RawUrl },
				{ "requireAdmin", requireadmin },
			};

			if (!String.IsNullOrEmpty(comment))
				data["description"] = comment;

			var validmethods = new JsonArray();
			data["supportedMethods"] = validmethods;

			// Get all methods which are valid methods on the class ...
			foreach (var method in Enum.GetValues<HttpMethod>())
			{
				// HttpMethod is used as flags. A method is listed when all its bits are in
				// allowedMethods. NONE is skipped because x & 0 == 0 would always match.
				if (method != HttpMethod.NONE)
					if ((allowedMethods & method) == method) // ... and which are marked as allowed via an attribute
					{
						var methodData = new JsonObject();

						validmethods.Add(methodData);
						methodData["method"] = method.ToString();

						// Any HttpMethod value other than these five throws, so a new enum member
						// must be added here.
						switch (method)
						{
							case HttpMethod.DELETE:
								break;
							case HttpMethod.GET:
								break;
							case HttpMethod.OPTIONS:
								break;
							case HttpMethod.POST:
								break;
							case HttpMethod.PUT:
								break;
							default:
								throw new InvalidOperationException();
						}

						// Every listed method gets the class Comment as its description.
						foreach (var attribute in GetType().GetCustomAttributes(true))
						{
							if (attribute is CommentAttribute com)
							{
								methodData["description"] = (attribute as CommentAttribute)!.Text;
								break;
							}
						}
					}
			}

			var properties = new JsonArray();
			data["properties"] = properties;

			// Get all properties of the class ...
			foreach (var p in GetType().GetProperties())
			{
				bool include = false;
				string comment2 = "";
				bool requireadmin2 = false;

				// check attributes
				foreach (var attribute in p.GetCustomAttributes(true))
				{
					if (attribute is DataMemberAttribute dm)
					{
						include = true;
					}

					if (attribute is CommentAttribute com)
						comment2 = (attribute as CommentAttribute)!.Text;

					if (attribute is RequiresAdminAttribute)
						requireadmin2 = true;
				}

				if (include)
				{
					var p2 = new JsonObject
					{
						{ "name", p.Name },
						{ "requireAdmin", requireadmin2 }
					};

					if (!String.IsNullOrEmpty(comment2))
						p2["comment"] = comment2;

					// indexType is "int" unless the type has two or more generic arguments. Then
					// it is the first argument's name, so Dictionary<Skilltype, long> reports
					// "Skilltype".
					if (typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))
					{
						p2["isList"] = true;

						var indexType = "int";

						if (p.PropertyType.GetGenericArguments().Length > 1)
						{
							indexType = p.PropertyType.GetGenericArguments().First().Name;
						}

						p2["indexType"] = indexType;
					}

					properties.Add(p2);
				}
			}

			var methods = new JsonArray();
			data["actions"] = methods;

			foreach (var method in GetType().GetMethods())
			{
				// Actions are public methods, inherited ones included, that don't start with
				// "Http", take at most one parameter and carry OperationContract.
				if (!method.Name.StartsWith("Http") && method.GetParameters().Length <= 1)
				{
					bool include = false;
					string comment3 = "";
					bool requireadmin3 = false;

					foreach (var attribute in method.GetCustomAttributes(true))
					{
						if (attribute is OperationContractAttribute oca)
							{
								include = true;
							}

							if (attribute is CommentAttribute com)
								comment3 = com.Text;

							if (attribute is RequiresAdminAttribute)
								requireadmin3 = true;
					}

					if (include)
					{
						var m2 = new JsonObject
						{
							{ "name", method.Name },
							{ "requireAdmin", requireadmin3 }
						};

						if (!String.IsNullOrEmpty(comment3))
							m2["comment"] = comment3;

						if (method.GetParameters().Length > 0)
						{
							var pt = new JsonObject();
							m2["parameterType"] = pt;

							var parameterType = method.GetParameters()[0].ParameterType;

							if (typeof(System.Collections.IEnumerable).IsAssignableFrom(parameterType) && !typeof(string).IsAssignableFrom(parameterType))
							{
								// valueType is the last generic argument, or the element type for
								// arrays.
								pt["valueType"] = (parameterType.GetGenericArguments().LastOrDefault() ?? parameterType.GetElementType())?.Name;
								pt["isList"] = true;

								var indexType2 = "int";

								if (parameterType.GetGenericArguments().Length > 1)
								{
									indexType2 = parameterType.GetGenericArguments().First().Name;
								}

								pt["indexType"] = indexType2;
							}
							else
							{
								pt["valueType"] = parameterType.Name;
							}
						}

						methods.Add(m2);

						// A void action has no returnType.
						if (method.ReturnType != typeof(void))
						{
							var p2 = new JsonObject();
							m2["returnType"] = p2;

							if (typeof(System.Collections.IEnumerable).IsAssignableFrom(method.ReturnType) && !typeof(string).IsAssignableFrom(method.ReturnType))
							{
								p2["valueType"] = (method.ReturnType.GetGenericArguments().LastOrDefault() ?? method.ReturnType.GetElementType())!.Name;
								p2["isList"] = true;

								var indexType = "int";

								if (method.ReturnType.GetGenericArguments().Length > 1)
								{
									indexType = method.ReturnType.GetGenericArguments().First().Name;
								}

								p2["indexType"] = indexType;
							}
							else
							{
								p2["valueType"] = method.ReturnType.Name;
							}
						}
					}
				}
			}

			var jo = new JsonSerializerOptions { WriteIndented = GlobalSettings.Settings.RemoteDebug };

			return JsonSerializer.Serialize(data, jo);
		}

		/// <summary>
		/// Method to serialize the data of an object
		/// </summary>
		/// <returns>A string containing a JSON representation of the object</returns>
		[OperationContract]
		public string HttpGet(string json, string propertyName, string propertyIndex)
		{
			// Only ?head=1, exactly "1", gives the head-only output.
			return Serialize(HttpGetInternal(), RequestInformation.Parameter.ContainsKey("head") && RequestInformation.Parameter["head"] == "1");
		}

		/// <summary>
		/// Method to serialize the data of an object
		/// </summary>
		/// <returns>A string containing a JSON representation of the object</returns>
		[OperationContract]
		public string HttpPost(string json, string propertyName, string propertyIndex)
		{
			var obj = HttpPostInternal(json, propertyName, propertyIndex);

			return Serialize(obj);
		}

		/// <summary>
		/// Method to serialize the data of an object
		/// </summary>
		/// <returns>A string containing a JSON representation of the object</returns>
		[OperationContract]
		public string HttpPut(string json, string propertyName, string propertyIndex)
		{
			var res = HttpPutInternal(json, propertyName);

			return Serialize(res);
		}

		/// <summary>
		/// Method to serialize the data of an object
		/// </summary>
		/// <returns>A string containing a JSON representation of the object</returns>
		[OperationContract]
		public string HttpDelete(string json, string propertyName, string propertyIndex)
		{
			var res = HttpDeleteInternal(propertyName, propertyIndex);

			return Serialize(res);
		}

		/// <summary>
		/// Internal HttpGet method to return the object. The default only returns self, overriden to provide special behavior
		/// </summary>
		/// <returns>usually 'this'</returns>
		protected virtual object? HttpGetInternal()
		{
			return this;
		}

		/// <summary>
		/// Internal HttpPost method to create an object. The default does nothing. Overriden to provide special behavior
		/// </summary>
		/// <returns></returns>
		protected virtual object? HttpPostInternal(string json, string propertyName, string propertyIndex)
		{
			// A null return serializes to {"error": "Nothing to return"}.
			return null;
		}

		/// <summary>
		/// Internal HttpPut method to update the internal data of an object
		/// </summary>
		/// <returns></returns>
		protected virtual object? HttpPutInternal(string json, string propertyName)
		{
			// The default false is sent as {"data": false}.
			return false;
		}

		/// <summary>
		/// Internal HttpDelete method to delete the internal data/object
		/// </summary>
		/// <returns></returns>
		protected virtual bool HttpDeleteInternal(string propertyName, string propertyIndex)
		{
			return false;
		}

		#endregion

	}
}
