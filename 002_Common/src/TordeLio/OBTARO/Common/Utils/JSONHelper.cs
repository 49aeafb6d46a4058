/*
 * Wraps Newtonsoft.Json's JsonConvert with default settings, turning JSON text into a typed object
 * and objects back into JSON.
 */
using Newtonsoft.Json;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class JSONHelper
    {
        public static T GetDeserializedObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ConvertObjectToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
