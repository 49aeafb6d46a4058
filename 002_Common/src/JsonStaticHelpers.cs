/*
 * Reads the value under a key of a JSON token as T, returning the default for a missing key or
 * JSON null, and deserializing nested objects from their JSON text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

public static class JsonStaticHelpers
{
	public static T GetValue<T>(this JToken jToken, string key, T defaultValue = default(T)) {
		dynamic strVal = jToken[key];
		var nullStr = strVal == null;
		if (nullStr || (strVal is JValue && ((JValue)strVal).Value == null)) {
			return defaultValue;
		}
		if (strVal is JObject) {
			return JsonConvert.DeserializeObject<T>(strVal.ToString());
		}

		return (T)strVal;
	}
}
