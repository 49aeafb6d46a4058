/*
 * A Newtonsoft.Json converter for nullable DateTime properties. Reading defers to the serializer's
 * normal DateTime? handling. Writing shifts a non-null value with ToUniversalTime before emitting
 * it, so 10:00 local on a machine at UTC+2 is written as 08:00 UTC.
 */
using System;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class JsonUTCDateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(DateTime?) == objectType;
        }

        public override object ReadJson(JsonReader reader,  Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<DateTime?>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is DateTime? && ((DateTime?)value )!=null)
            {
                writer.WriteValue(((DateTime?)value).Value.ToUniversalTime());
            }
        }
    }
}
