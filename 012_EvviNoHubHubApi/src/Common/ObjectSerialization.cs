/*
 * Serializes and deserializes JSON with Json.NET default settings; the pipe server uses it to turn
 * request strings into typed objects.
 */
using Newtonsoft.Json;

namespace EvviNo.Hub.HubApi.Common
{
    public static class ObjectSerialization
    {
        public static string SerializeObject<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeObject<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

    }
}
