/*
 * Holds one text-valued reading keyed by attribute, with optional color code and reading ids.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using Newtonsoft.Json;

    public class TextReading
    {
        public long PK { get; set; }

        /// <summary>
        /// JSON uses the short names attid, ID and v for AttributeID, CustomReading and Value; the
        /// other properties keep their C# names.
        /// </summary>
        [JsonProperty("attid")]
        public long? AttributeID { get; set; }

        public long? ColorCode { get; set; }

        public long? ReadingID { get; set; }

        public long? UniqueID { get; set; }

        [JsonProperty("ID")]
        public long? CustomReading { get; set; }

        [JsonProperty("v")]
        public string Value { get; set; }
    }
}
