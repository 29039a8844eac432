using Newtonsoft.Json;

namespace ObdeNix.Common.Base
{
    /// <summary>
    /// Json helper over Newtonsoft.Json
    /// </summary>
    public static class JsonConvert2
    {
        /// <summary>
        /// Serialize object to json
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string SerializeObject(object obj)
        {
            // With default settings a reference loop throws JsonSerializationException.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Serialize object to json, ignore reference loops
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string SerializeObject2(object obj)
        {
            // Loops are left out of the output instead of throwing.
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        /// <summary>
        /// Deserialize json to object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T DeserializeObject<T>(string json)
        {
            // Malformed JSON throws a JsonException.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
