/*
 * Lets a subclass choose which object a JSON object becomes. ReadJson loads the whole object, asks
 * Create for an instance, and then has the serializer fill that instance from the same JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TordeLio.OBTARO.RestAPI.Json
{
    /// <summary>
    /// Reads JSON into the object that Create chooses (a subclass of T), then fills it from the
    /// JSON. Only reading is supported.
    /// </summary>
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jsonObject);

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives null without calling Create.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            JObject jsonObject = JObject.Load(reader);
            T target = Create(objectType, jsonObject);
            if (target == null)
            {
                return null;
            }
            // A fresh reader over the loaded object is needed because the original reader has
            // already moved past it.
            serializer.Populate(jsonObject.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
