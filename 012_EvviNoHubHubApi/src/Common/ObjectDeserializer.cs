/*
 * JSON converter for object-typed members: reading returns strings and booleans as plain values
 * and objects or arrays as JToken trees, while writing emits the value directly.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvviNo.Hub.HubApi.Common
{
    public class ObjectDeserializer : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        /// <summary>
        /// Reads the current token's value; arrays and objects are loaded whole as JToken.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = new JValue(reader.Value);
            switch (reader.TokenType)
            {
                case JsonToken.String:
                    return (string)token;
                case JsonToken.Boolean:
                    return (bool?)token;
                case JsonToken.StartObject:
                case JsonToken.StartArray:
                    // Load consumes the whole object or array, leaving the reader on its closing
                    // token as the serializer expects.
                    return JToken.Load(reader);
                default:
                    // Numbers, nulls and other tokens come back as the reader's raw value.
                    return reader.Value;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(object);
        }
    }
}
