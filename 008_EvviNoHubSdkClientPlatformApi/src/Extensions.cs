/*
 * Converts HubData and HubResponse payloads into caller-chosen .NET types. ExtractValue<T>
 * dispatches on which HubData value is set: exact type matches return directly, lists and maps are
 * rebuilt item by item through generic methods called by reflection, and other values are turned
 * into text and then converted through JSON parsing and CastType. Errors are logged and become the
 * default value instead of escaping. The static JsonFormatter serves both ToJson and the
 * message-to-string path.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Google.Protobuf.Reflection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;
using Type = System.Type;

namespace EvviNo.Hub.Sdk.ClientPlatform.Api
{
    public static class Extensions
    {
        /// <summary>
        /// Handles to this class's own generic methods, closed with MakeGenericMethod inside
        /// ExtractValue when the target type is only known at run time. GetMethod(string) looks up
        /// public methods by name alone, so these four must stay public and not overloaded or the
        /// lookups fail.
        /// </summary>
        static MethodInfo unpackMessageMi = typeof(Extensions).GetMethod(nameof(UnpackMessage));
        static MethodInfo createTypeMi = typeof(Extensions).GetMethod(nameof(CreateType));
        static MethodInfo extractAndAddMi = typeof(Extensions).GetMethod(nameof(ExtractAndAdd));
        static MethodInfo extractAndAddNvpMi = typeof(Extensions).GetMethod(nameof(ExtractAndAddNvp));

        /// <summary>
        /// Leaves out fields that hold default values and can resolve Any payloads whose types are
        /// in HubData's descriptor file; because it is settable, replacing it changes both ToJson
        /// and ExtractValue's message-to-string output.
        /// </summary>
        public static JsonFormatter JsonFormatter { get; set; } = new JsonFormatter(new JsonFormatter.Settings(formatDefaultValues: false, TypeRegistry.FromMessages(HubData.Descriptor)));
        public static T UnpackMessage<T>(Any content) where T : IMessage, new()
        {
            return content.Unpack<T>();
        }

        /// <summary>
        /// Unpack throws when the Any does not hold a T, so the type argument must match the packed
        /// message.
        /// </summary>
        public static string ToJson<T>(this Any content) where T : IMessage, new()
        {
            var obj = UnpackMessage<T>(content);
            return JsonFormatter.Format(obj);
        }

        public static T CreateType<T>() where T : class, new()
        {
            return new T();
        }

        /// <summary>
        /// True only when the CA certificate, client certificate and client key are all non-empty;
        /// a null at any level gives false.
        /// </summary>
        public static bool HasClientCert(this ClientSettings settings)
        {
            if (!string.IsNullOrEmpty(settings?.Security?.Certs?.CaCert) && !string.IsNullOrEmpty(settings?.Security?.Certs?.ClientCert) && !string.IsNullOrEmpty(settings?.Security?.Certs?.ClientKey))
            {
                return true;
            }
            return false;
        }

        public static bool HasClientCert(this ClientSettingsResponse response)
        {
            if (!string.IsNullOrEmpty(response?.Certs?.CaCert) && !string.IsNullOrEmpty(response?.Certs?.ClientCert) && !string.IsNullOrEmpty(response?.Certs?.ClientKey))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Targets of the reflected calls in ExtractValue: each item is converted to _ItemType
        /// recursively before being added, and a null collection is skipped.
        /// </summary>
        public static void ExtractAndAdd<_ListType, _ItemType>(_ListType list, HubData data) where _ListType : System.Collections.Generic.IList<_ItemType>
        {
            list?.Add(data.ExtractValue<_ItemType>());
        }

        public static void ExtractAndAddNvp<_ListType, _ItemType>(_ListType list, string key, HubData data) where _ListType : System.Collections.Generic.IDictionary<string, _ItemType>
        {
            list?.Add(key, data.ExtractValue<_ItemType>());
        }

        /// <summary>
        /// Only a Complete response yields a value: a HubResponse target gets the response itself
        /// and any other T converts Content, while every other status gives default(T).
        /// </summary>
        public static T ExtractValue<T>(this HubResponse response)
        {
            if (response.Status == MessageStatus.Complete)
            {
                if (typeof(T) == typeof(HubResponse))
                {
                    return response.CastType<T>();
                }
                return response.Content.ExtractValue<T>();
            }
            return default;
        }

        /// <summary>
        /// The outer catch logs anything thrown during conversion and returns defaultValue.
        /// </summary>
        public static T ExtractValue<T>(this HubData data, T defaultValue = default)
        {
            string? valueAsString = null;
            try
            {
                // Requesting HubData returns the same instance, even null, because this check
                // comes before the null test.
                if (typeof(T) == typeof(HubData))
                {
                    return data.CastType<T>();
                }
                if (data is null) return defaultValue;
                JToken? json = null;
                switch (data.ValueCase)
                {
                    // A null value gives default(T), not the caller's defaultValue.
                    case HubData.ValueOneofCase.NullValue:
                        return default;
                    // Helpers.JsonToObject logs its own failures and returns default(T).
                    case HubData.ValueOneofCase.ObjectValue:
                        {
                            return Helpers.JsonToObject<T>(data.ObjectValue)!;
                        }
                    case HubData.ValueOneofCase.MessageValue:
                        switch (Type.GetTypeCode(typeof(T)))
                        {
                            // A string target gets the message rendered as JSON by the shared
                            // formatter.
                            case TypeCode.String:
                                valueAsString = JsonFormatter.Format(data.MessageValue);
                                return valueAsString.CastType<T>();
                            default:
                                {
                                    // Make sure that the actual type is assignable
                                    if (!(typeof(IMessage).IsAssignableFrom(typeof(T))))
                                    {
                                        throw new Exception($"Message not the same type. Expected \"{typeof(T).ToString()}\", got \"{data.MessageValue.TypeUrl}\"");
                                    }

                                    // T is only known at run time, so UnpackMessage is closed over
                                    // it by reflection; a type mismatch throws and ends in
                                    // defaultValue.
                                    MethodInfo unpackMessageIm = unpackMessageMi.MakeGenericMethod(typeof(T));
                                    return (T)unpackMessageIm.Invoke(null, [data.MessageValue]);
                                }
                        }
                    // Scalar cases share one pattern: the exact type or an object target takes the
                    // value as is, and any other target gets its text. For example, Int32Value 42
                    // requested as long becomes "42", which JToken parses as an integer and
                    // Value<long> returns as 42.
                    case HubData.ValueOneofCase.BoolValue:
                        if (Type.GetTypeCode(typeof(T)) == TypeCode.Boolean || typeof(T).Name == "Object")
                        {
                            return data.BoolValue.CastType<T>();
                        }
                        else
                        {
                            valueAsString = data.BoolValue ? "true" : "false";
                        }
                        break;
                    case HubData.ValueOneofCase.Int32Value:
                        if (Type.GetTypeCode(typeof(T)) == TypeCode.Int32 || typeof(T).Name == "Object")
                        {
                            return data.Int32Value.CastType<T>();
                        }
                        else
                        {
                            valueAsString = data.Int32Value.ToString();
                        }
                        break;
                    case HubData.ValueOneofCase.Int64Value:
                        if (Type.GetTypeCode(typeof(T)) == TypeCode.Int64 || typeof(T).Name == "Object")
                        {
                            return data.Int64Value.CastType<T>();
                        }
                        else
                        {
                            valueAsString = data.Int64Value.ToString();
                        }
                        break;
                    case HubData.ValueOneofCase.Uint32Value:
                        if (Type.GetTypeCode(typeof(T)) == TypeCode.UInt32 || typeof(T).Name == "Object")
                        {
                            return data.Uint32Value.CastType<T>();
                        }
                        else
                        {
                            valueAsString = data.Uint32Value.ToString();
                        }
                        break;
                    case HubData.ValueOneofCase.Uint64Value:
                        if (Type.GetTypeCode(typeof(T)) == TypeCode.UInt64 || typeof(T).Name == "Object")
                        {
                            return data.Uint64Value.CastType<T>();
                        }
                        else
                        {
                            valueAsString = data.Uint64Value.ToString();
                        }
                        break;
                    // The text is used directly, so StringValue "true" requested as bool parses as
                    // a JSON boolean and returns true.
                    case HubData.ValueOneofCase.StringValue:
                        if (typeof(T).Name == "Object")
                        {
                            return data.StringValue.CastType<T>();
                        }
                        valueAsString = data.StringValue;
                        break;
                    case HubData.ValueOneofCase.FloatValue:
                        if (Type.GetTypeCode(typeof(T)) == TypeCode.Single || typeof(T).Name == "Object")
                        {
                            return data.FloatValue.CastType<T>();
                        }
                        else
                        {
                            valueAsString = data.FloatValue.ToString();
                        }
                        break;
                    case HubData.ValueOneofCase.DoubleValue:
                        if (Type.GetTypeCode(typeof(T)) == TypeCode.Double || typeof(T).Name == "Object")
                        {
                            return data.DoubleValue.CastType<T>();
                        }
                        else
                        {
                            valueAsString = data.DoubleValue.ToString();
                        }
                        break;
                    // A byte[] target gets a new array copied out of the ByteString, and a
                    // ByteString target gets the stored instance.
                    case HubData.ValueOneofCase.BinaryValue:
                        if (typeof(T) == typeof(byte[]) || typeof(T).Name == "Object")
                        {
                            return data.BinaryValue.ToByteArray().CastType<T>();
                        }
                        if (typeof(T) == typeof(ByteString) || typeof(T).Name == "Object")
                        {
                            return data.BinaryValue.CastType<T>();
                        }
                        // Other targets see the Base64 text wrapped in quotes so JToken reads it
                        // as a JSON string. Bytes 1, 2, 3 become "AQID" with quote characters, and
                        // a string target receives those quotes too.
                        valueAsString = $"\"{data.BinaryValue.ToBase64()}\"";
                        break;
                    // An object target gets a List<object> with each item extracted as object, so
                    // nested lists and maps become List<object> and Dictionary<string, object>.
                    case HubData.ValueOneofCase.ListValue:
                        if (typeof(T).Name == "Object")
                        {
                            Type listType = typeof(List<object>);
                            Type listItemType = listType.GenericTypeArguments[0];

                            MethodInfo createTypeIm = createTypeMi.MakeGenericMethod(typeof(List<object>));
                            List<object> list = (List<object>)createTypeIm.Invoke(null, []);
                            MethodInfo extractAndAddIm = extractAndAddMi.MakeGenericMethod(typeof(List<object>), listItemType);
                            foreach (var d in data.ListValue.Values)
                            {
                                extractAndAddIm.Invoke(null, [list, d]);
                            }
                            return list.CastType<T>();
                        }
                        // Other list targets must be generic with a public parameterless
                        // constructor, since the item type comes from the first generic argument
                        // and CreateType needs new(). A list type that breaks this makes the
                        // reflection throw, ending in defaultValue. Non-list targets leave
                        // valueAsString null.
                        if (typeof(IList).IsAssignableFrom(typeof(T)) || typeof(T).Name == "Object")
                        {
                            Type listType = typeof(T);
                            Type listItemType = listType.GenericTypeArguments[0];

                            MethodInfo createTypeIm = createTypeMi.MakeGenericMethod(typeof(T));
                            T list = (T)createTypeIm.Invoke(null, []);
                            MethodInfo extractAndAddIm = extractAndAddMi.MakeGenericMethod(typeof(T), listItemType);
                            foreach (var d in data.ListValue.Values)
                            {
                                extractAndAddIm.Invoke(null, [list, d]);
                            }
                            return list;
                        }
                        break;
                    case HubData.ValueOneofCase.MapValue:
                        // An object target gets a Dictionary<string, object>, with each value
                        // extracted as object.
                        if (typeof(T).Name == "Object")
                        {
                            Dictionary<string, object> map = new Dictionary<string, object>();
                            foreach (var d in data.MapValue.Values)
                            {
                                ExtractAndAddNvp<Dictionary<string, object>, object>(map, d.Key, d.Value);
                            }
                            return map.CastType<T>();
                        }
                        // Dictionary targets take their value type from the second generic
                        // argument; each value is converted to it under its string key.
                        if (typeof(IDictionary).IsAssignableFrom(typeof(T)))
                        {
                            Type nvpType = typeof(T);
                            Type nvpItemType = nvpType.GenericTypeArguments[1];

                            MethodInfo createTypeIm = createTypeMi.MakeGenericMethod(typeof(T));
                            T map = (T)createTypeIm.Invoke(null, []);
                            MethodInfo extractAndAddIm = extractAndAddNvpMi.MakeGenericMethod(typeof(T), nvpItemType);
                            foreach (var d in data.MapValue.Values)
                            {
                                extractAndAddIm.Invoke(null, [map, d.Key, d.Value]);
                            }
                            return map;
                        }
                        // A list target receives only the map's values, in enumeration order; keys
                        // are dropped.
                        if (typeof(IList).IsAssignableFrom(typeof(T)))
                        {
                            Type listType = typeof(T);
                            Type listItemType = listType.GenericTypeArguments[0];

                            MethodInfo createTypeIm = createTypeMi.MakeGenericMethod(typeof(T));
                            T list = (T)createTypeIm.Invoke(null, []);
                            MethodInfo extractAndAddIm = extractAndAddMi.MakeGenericMethod(typeof(T), listItemType);
                            foreach (var d in data.MapValue.Values)
                            {
                                extractAndAddIm.Invoke(null, [list, d.Value]);
                            }
                            return list;
                        }
                        break;
                    // Any other case, including no value set, falls back to the message's own
                    // string form.
                    default:
                        valueAsString = data.ToString();
                        break;
                }

                // A string target returns the collected text unparsed.
                if (Type.GetTypeCode(typeof(T)) == TypeCode.String)
                {
                    return valueAsString.CastType<T>();
                }

                // The text is first parsed as JSON so numbers, booleans and quoted strings convert
                // through JToken.Value<T>; if that throws, CastType gets the raw text. A null
                // result or a second failure leaves defaultValue, and neither failure is logged.
                if (!valueAsString.IsNullOrEmpty())
                {
                    try
                    {
                        json = JToken.Parse(valueAsString);
                        if (json is not null)
                        {
                            return json.Value<T>();
                        }
                    }
                    catch (Exception) { };
                    try
                    {
                        var obj = valueAsString.CastType<T>();
                        if (obj != null)
                        {
                            return obj;
                        }
                    }
                    catch (Exception) { };
                }
            }
            catch (Exception e)
            {
                // valueAsString shows how far conversion got before the exception.
                Utils.Logger.LogError(e, "(Extensions::{currentMethod}) Exception. valueAsString: '{valueAsString}'", Utils.GetCurrentMethod("ExtractValue"), valueAsString);
            }
            return defaultValue;
        }
    }
}
