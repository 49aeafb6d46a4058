/*
 * Holds one date-typed reading value, serialized with the short keys attid, v and ID in place of
 * AttributeID, Value and CustomReading; ReadingID, ColorCode and UniqueID keep their names.
 */
using System;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class DateReading
    {
        public long PK { get; set; }
        [JsonProperty(PropertyName = "attid")]
        public Nullable<long> AttributeID { get; set; }
        public Nullable<long> ColorCode { get; set; }
        public Nullable<long> ReadingID { get; set; }
        public Nullable<long> UniqueID { get; set; }
        [JsonProperty(PropertyName = "ID")]
        public Nullable<long> CustomReading { get; set; }
        [JsonProperty(PropertyName = "v")]
        public Nullable<DateTime> Value { get; set; }
    }
}
