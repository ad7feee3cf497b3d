/*
 * Supplies shared JSON serializers and the packing direction for HubData: ToHubData and Set pick a
 * value case from the static type, then the runtime type, and fall back to JSON text. It also
 * holds small predicates used around hub messages: notify-mask bit tests, cache command and event
 * detection by name prefix, wildcard matching, query-string properties in message names and a
 * SHA-256 content hash. ProtoMessageConverter routes protobuf messages through protobuf's own JSON
 * mapping inside Newtonsoft.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;
using System.Security.Cryptography;
using Type = System.Type;


namespace EvviNo.Hub.Sdk.ClientPlatform.Api
{
    public static class Helpers
    {
        private static JsonSerializer? _jsonSerializer = null;

        /// <summary>
        /// Created on first use and reused afterward; null members are left out of the output.
        /// </summary>
        public static JsonSerializer JsonSerializer
        {
            get
            {
                _jsonSerializer ??= JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                return _jsonSerializer;
            }
        }

        private static JsonSerializer? _jsonIMessageSerializer = null;

        /// <summary>
        /// Same settings plus ProtoMessageConverter, so protobuf messages anywhere in the graph use
        /// protobuf's JSON mapping.
        /// </summary>
        public static JsonSerializer JsonIMessageSerializer
        {
            get
            {
                if (_jsonIMessageSerializer is null)
                {
                    _jsonIMessageSerializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    _jsonIMessageSerializer.Converters.Add(new ProtoMessageConverter());
                }
                return _jsonIMessageSerializer;
            }
        }

        /// <summary>
        /// The serializer is chosen from the static type T. Parse errors are logged and return
        /// default(T), so a null result can mean bad JSON or a JSON null.
        /// </summary>
        public static T? JsonToObject<T>(string jsonString)
        {
            try
            {
                using var sr = new StringReader(jsonString);
                using var jsonTextReader = new JsonTextReader(sr);
                if (typeof(IMessage).IsAssignableFrom(typeof(T)))
                {
                    return JsonIMessageSerializer.Deserialize<T>(jsonTextReader);
                }
                return JsonSerializer.Deserialize<T>(jsonTextReader);
            }
            catch (Exception e)
            {
                Utils.Logger.LogError(e, "{currentMethod}", Utils.GetCurrentMethod("JsonToObject"));
            }
            return default;
        }

        /// <summary>
        /// Also chooses by static T, so a message passed as object goes through the plain
        /// serializer; failures are logged and return null.
        /// </summary>
        public static string? ObjectToJson<T>(this T source)
        {
            try
            {
                var sb = new StringBuilder();
                using var sw = new StringWriter(sb);
                if (typeof(IMessage).IsAssignableFrom(typeof(T)))
                {
                    JsonIMessageSerializer.Serialize(sw, source);
                }
                else
                {
                    JsonSerializer.Serialize(sw, source);
                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                Utils.Logger.LogError(e, "ObjectToJson");
            }
            return null;
        }

        /// <summary>
        /// Check if the notifyType is in the registration mask
        /// </summary>
        /// <param name="messageRegistrationMask">Registration mask. The mask returned when registering a callback with NotifyTypes</param>
        /// <param name="notifyType">NotifyType to check (NotifyType.Before or NofifyType.Complete or NotifyType.Default)</param>
        /// <returns>true if the notifyType is within the mask, false if not</returns>
        public static bool CheckRemoteRegistrationMask(uint? messageRegistrationMask, NotifyType notifyType)
        {
            // Each notify type owns bit (numeric value + 1): a type with value 1 tests bit 2, mask
            // value 4. A null mask never matches.
            return messageRegistrationMask is not null && ((1 << ((int)notifyType + 1)) & messageRegistrationMask) != 0;
        }

        /// <summary>
        /// Names the set bits in the fixed order Default, Before, Complete, joined by " | "; a null
        /// mask or one with none of these bits gives an empty string.
        /// </summary>
        public static string RegistrationMaskToString(uint? messageRegistrationMask)
        {
            var maskString = "";
            if (CheckRemoteRegistrationMask(messageRegistrationMask, NotifyType.Default))
            {
                maskString += $"{NotifyType.Default}";
            }
            if (CheckRemoteRegistrationMask(messageRegistrationMask, NotifyType.Before))
            {
                maskString += $"{(maskString.Length == 0 ? "" : " | ")}{NotifyType.Before}";
            }
            if (CheckRemoteRegistrationMask(messageRegistrationMask, NotifyType.Complete))
            {
                maskString += $"{(maskString.Length == 0 ? "" : " | ")}{NotifyType.Complete}";
            }
            return maskString;
        }

        /// <summary>
        /// Only NamedPipes is recognized, and only with a non-empty pipe name; nulls at any level
        /// and every other protocol give false.
        /// </summary>
        public static bool ProtocolSettingsAvailable(this ClientSettings settings, IpcProtocol protocol)
        {
            if (protocol == IpcProtocol.NamedPipes)
            {
                return settings?.Protocol?.NamedPipes?.PipeName?.IsNullOrEmpty() == false;
            }
            return false;
        }

        /// <summary>
        /// Determines if a string matches a specified pattern
        /// </summary>
        /// <param name="str">The string to match</param>
        /// <param name="pattern">Pattern to match on. Supports wildcard (*, ?)</param>
        /// <returns>True if match found, otherwise false</returns>
        public static bool Like(this string str, string pattern)
        {
            // Escaping makes every pattern character literal; the escaped * and ? then become .*
            // and ., and the anchors force a whole-string match. Case is ignored and . crosses
            // newlines, so "cache*" matches "CacheCmd" and "a?c" matches "abc" but not "ac".
            return new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline, System.Threading.Timeout.InfiniteTimeSpan).IsMatch(str);
        }

        /// <summary>
        /// Simplify to check if the HubResponse object is done
        /// </summary>
        /// <param name="o">HubResponse object to check for done</param>
        /// <returns>true if the HubResponse is done, false if not</returns>
        public static bool IsDone(this HubResponse o)
        {
            if (o is null) return false;
            // Relies on enum order: Failed and every status after it count as finished.
            return o.Status >= MessageStatus.Failed;
        }

        public static bool IsCacheMessage(this HubMessage o)
        {
            if (o is null) return false;
            // Cache commands and events are told apart only by name prefix, and only for Default
            // notifications.
            return o.Notify == NotifyType.Default && o.Name.StartsWith(CacheAction<CacheActionType>.Prefix);
        }

        public static bool IsCacheMessage(this Subscription o)
        {
            if (o is null) return false;
            return o.Notify == NotifyType.Default && o.Name.StartsWith(CacheAction<CacheActionType>.Prefix);
        }

        public static bool IsCacheEvent(this HubMessage o)
        {
            if (o is null) return false;
            return o.Notify == NotifyType.Default && o.Name.StartsWith(CacheAction<CacheEventType>.Prefix);
        }

        public static bool IsCacheEvent(this IRegistrationItem o)
        {
            if (o is null) return false;
            return o.Notify == NotifyType.Default && o.Name.StartsWith(CacheAction<CacheEventType>.Prefix);
        }

        public static bool IsCacheEvent(this Subscription o)
        {
            if (o is null) return false;
            return o.Notify == NotifyType.Default && o.Name.StartsWith(CacheAction<CacheEventType>.Prefix);
        }

        /// <summary>
        /// Extract properties from a target string. Where properties are contained following a '?' character with '&' used to delimit them
        /// </summary>
        /// <param name="inputString">The full string with the properties to extract. i.e. "host/hub/topics?one=1&two=2"</param>
        /// <param name="properties">Wrapped parameter dictionary where extracted properties will be returned</param>
        private static string ExtractProperties(string inputString, IDictionary<string, string> properties)
        {
            // Unlike CacheAction.ExtractProperties, this adds into an existing dictionary,
            // lower-cases keys and overwrites entries with the same key. For example,
            // "host/hub/topics?One=1&two=2" returns "host/hub/topics" and sets one=1 and two=2.
            int indexOfChar = inputString.IndexOf('?');
            if (indexOfChar == -1)
            {
                return inputString;
            }
            string queryString = inputString.Substring(indexOfChar + 1);
            System.Collections.Specialized.NameValueCollection values = System.Web.HttpUtility.ParseQueryString(queryString);
            foreach (string? key in values.Keys)
            {
                if (key is null) continue;
                properties[key.ToLowerInvariant()] = values[key]!;
            }
            return inputString.Substring(0, indexOfChar);
        }

        /// <summary>
        /// Determines the properties provided by a message inside the message name and places them in the message properties dictionary. Message name will
        /// then be set to the base name when the method returns.
        /// </summary>
        /// <param name="message">Hub message with name containing ? delimited properties, these properties will be placed into the message properties dictionary</param>
        public static void NameToProperties(this HubMessage message)
        {
            // Changes the message in place: query keys merge into Properties and Name loses
            // everything from the '?' on.
            message.Name = ExtractProperties(message.Name, message.Properties);
        }

        /// <summary>
        /// Creates a unique string for a HubData object
        /// </summary>
        /// <param name="data">The HubData object</param>
        /// <returns>A hash string representing the HubData object</returns>
        public static string CreateHash(this HubData data)
        {
            using SHA256 sha256 = SHA256.Create();
            // Hashes the protobuf binary form; the result is 64 uppercase hex characters once the
            // dashes are removed.
            byte[] bytes = data.ToByteArray();
            return BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", "");
        }

        /// <summary>
        /// Returns a new HubData. An argument whose static type is HubData picks the overload below
        /// instead, which returns the same instance.
        /// </summary>
        public static HubData ToHubData<T>(this T value)
        {
            HubData result = new ();
            SetData(result, value);
            return result;
        }

        public static HubData ToHubData(HubData value)
        {
            return value;
        }

        /// <summary>
        /// Merges value into data without clearing it first, unlike the generic Set.
        /// </summary>
        public static void Set(this HubData data, HubData value)
        {
            data.MergeFrom(value);
        }

        public static void Set<T>(this HubData data, T value)
        {
            SetData(data, value);
        }

        /// <summary>
        /// Clears any earlier value, then picks the case from the TypeCode of the static type;
        /// object and other non-primitive T reach the default branch, which tests the runtime type.
        /// The finally block runs on every path, the return included, so a null, a value no branch
        /// stored or one whose setter threw ends up as JSON text.
        /// </summary>
        private static void SetData<T>(HubData data, T value)
        {
            try
            {
                data.ClearValue();
                switch (Type.GetTypeCode(typeof(T)))
                {
                    case TypeCode.Empty:
                    case TypeCode.DBNull:
                        data.NullValue = NullValue.NullValue;
                        break;
                    case TypeCode.Boolean:
                        data.BoolValue = (bool)(object)value;
                        break;
                    // 16-bit integers, signed and unsigned, are widened into Int32Value and read
                    // back as Int32.
                    case TypeCode.Int16:
                        data.Int32Value = (short)(object)value;
                        break;
                    case TypeCode.Int32:
                        data.Int32Value = (int)(object)value;
                        break;
                    case TypeCode.Int64:
                        data.Int64Value = (long)(object)value;
                        break;
                    case TypeCode.UInt16:
                        data.Int32Value = (ushort)(object)value;
                        break;
                    case TypeCode.UInt32:
                        data.Uint32Value = (uint)(object)value;
                        break;
                    case TypeCode.UInt64:
                        data.Uint64Value = (ulong)(object)value;
                        break;
                    case TypeCode.String:
                        data.StringValue = (string)(object)value;
                        break;
                    case TypeCode.Single:
                        data.FloatValue = (float)(object)value;
                        break;
                    case TypeCode.Double:
                        data.DoubleValue = (double)(object)value;
                        break;
                    // Order matters: HubData and messages first, then scalars boxed as object,
                    // then byte arrays and JSON tokens before the IDictionary and IEnumerable
                    // tests, because those types are also enumerable.
                    default:
                        if (value is HubData)
                        {
                            data.MergeFrom((HubData)(object)value);
                        }
                        else if (value is IMessage || typeof(IMessage).IsAssignableFrom(typeof(T)))
                        {
                            data.MessageValue = Any.Pack((IMessage)(object)value);
                        }
                        else if (value is bool)
                        {
                            data.BoolValue = (bool)(object)value;
                        }
                        else if (value is short)
                        {
                            data.Int32Value = (short)(object)value;
                        }
                        else if (value is int)
                        {
                            data.Int32Value = (int)(object)value;
                        }
                        else if (value is long)
                        {
                            data.Int64Value = (long)(object)value;
                        }
                        else if (value is ushort)
                        {
                            data.Int32Value = (ushort)(object)value;
                        }
                        else if (value is uint)
                        {
                            data.Uint32Value = (uint)(object)value;
                        }
                        else if (value is ulong)
                        {
                            data.Uint64Value = (ulong)(object)value;
                        }
                        else if (value is string)
                        {
                            data.StringValue = (string)(object)value;
                        }
                        else if (value is float)
                        {
                            data.FloatValue = (float)(object)value;
                        }
                        else if (value is double)
                        {
                            data.DoubleValue = (double)(object)value;
                        }
                        else if (value is byte[] bytes)
                        {
                            data.BinaryValue = ByteString.CopyFrom(bytes);
                        }
                        else if (value is JObject)
                        {
                            data.ObjectValue = ((JObject)(object)value).ToString(Newtonsoft.Json.Formatting.None);
                        }
                        else if (value is JArray)
                        {
                            data.ObjectValue = ((JArray)(object)value).ToString(Newtonsoft.Json.Formatting.None);
                        }
                        else if (value is System.Collections.IDictionary dict)
                        {
                            data.MapValue = new HubDataMap();
                            var en = dict.GetEnumerator();
                            while (en.MoveNext())
                            {
                                var keyValue = (DictionaryEntry)en.Current;
                                data.MapValue.Values.Add((string)keyValue.Key, keyValue.Value is HubData hubData ? hubData : ToHubData(keyValue.Value));
                            }
                        }
                        else if (value is System.Collections.IEnumerable enumerable)
                        {
                            data.ListValue = new HubDataList();
                            foreach (var item in enumerable)
                            {
                                data.ListValue.Values.Add(item is HubData hubData ? hubData : ToHubData(item));
                            }
                        }
                        break;
                }
                return;
            }
            catch (Exception)
            {
                // A failed conversion leaves no partial value, so the finally block can store JSON
                // instead.
                data.ClearValue();
            }

            // If no hub value has been set, store as json
            finally
            {
                try
                {
                    // Only an unset value is replaced, keeping a successful conversion; a null
                    // input stores the JSON text null.
                    if (data.ValueCase == HubData.ValueOneofCase.None)
                    {
                        data.ObjectValue = JsonConvert.SerializeObject(value);
                    }
                }
                //should never throw but wrap in targeted try/catch just in case
                catch (Exception t)
                {
                    Utils.Logger.LogWarning(t, "{currentMethod} | Unable to convert value of type \"{pluginName}\" to HubData", Utils.GetCurrentMethod("SetData"), typeof(T).Name);
                    data.ClearValue();
                }
            }
        }
    }

    /// <summary>
    /// Lets Newtonsoft handle protobuf message types by handing them to protobuf's own JSON parser
    /// and formatter.
    /// </summary>
    internal class ProtoMessageConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IMessage).IsAssignableFrom(objectType);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // The current token is read into a dynamic object graph and written back to text,
            // because protobuf's JsonParser works on JSON strings. The target type needs a public
            // parameterless constructor to supply its descriptor.
            var expandoObjectConverter = new Newtonsoft.Json.Converters.ExpandoObjectConverter();
            var readObject = expandoObjectConverter.ReadJson(reader, objectType, existingValue, serializer);
            var json = JsonConvert.SerializeObject(readObject);
            var inst = (IMessage)Activator.CreateInstance(objectType);
            return JsonParser.Default.Parse(json, inst.Descriptor);
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // Writes the protobuf formatter's output as raw JSON, bypassing Newtonsoft's own
            // formatting.
            writer.WriteRawValue(JsonFormatter.Default.Format((IMessage)value));
        }
    }
}
