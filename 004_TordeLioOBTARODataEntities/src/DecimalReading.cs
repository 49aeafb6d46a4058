/*
 * Holds one reading value as a nullable double under the JSON key v, with AttributeID sent as
 * attid and CustomReading as ID.
 */
using System;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class DecimalReading
    {
        public long PK { get; set; }
        [JsonProperty(PropertyName = "attid")]
        public Nullable<long> AttributeID { get; set; }
        public Nullable<long> ColorCode { get; set; }
        /// <summary>
        /// The explicit name keeps this key as ReadingID even if the property is renamed.
        /// </summary>
        [JsonProperty(PropertyName = "ReadingID")]
        public Nullable<long> ReadingID { get; set; }
        public Nullable<long> UniqueID { get; set; }
        [JsonProperty(PropertyName = "ID")]
        public Nullable<long> CustomReading { get; set; }
        [JsonProperty(PropertyName = "v")]
        public Nullable<double> Value { get; set; }
    }
}
