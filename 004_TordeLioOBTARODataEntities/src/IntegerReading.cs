/*
 * Holds one integer attribute value of a reading, using short JSON keys: AttributeID travels as
 * attid, Value as v, and CustomReading as ID. ColorCode, ReadingID and UniqueID keep their own
 * names.
 */
using System;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class IntegerReading
    {
        public long PK { get; set; }

        [JsonProperty(PropertyName = "attid")]
        public System.Nullable<long> AttributeID { get; set; }
        public System.Nullable<long> ColorCode { get; set; }
        public System.Nullable<long> ReadingID { get; set; }
        public System.Nullable<long> UniqueID { get; set; }
        [JsonProperty(PropertyName = "v")]
        public System.Nullable<long> Value { get; set; }
        [JsonProperty(PropertyName = "ID")]
        public System.Nullable<long> CustomReading { get; set; }
    }
}
