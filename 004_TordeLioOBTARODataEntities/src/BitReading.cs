/*
 * Holds one integer-typed reading value; attributes rename AttributeID, Value and CustomReading to
 * the short JSON keys attid, v and ID.
 */
using System;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class BitReading
    {
        public long PK { get; set; }
        [JsonProperty(PropertyName = "attid")]
        public Nullable<long> AttributeID { get; set; }
        public Nullable<long> ColorCode { get; set; }
        public Nullable<long> ReadingID { get; set; }
        public Nullable<long> UniqueID { get; set; }
        [JsonProperty(PropertyName = "v")]
        public Nullable<long> Value { get; set; }
        /// <summary>
        /// Uses the same JSON key as ReadingID in CustomReading.
        /// </summary>
        [JsonProperty(PropertyName = "ID")]
        public Nullable<long> CustomReading { get; set; }         
    }
}
