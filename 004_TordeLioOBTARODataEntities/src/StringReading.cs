/*
 * Holds one string-valued reading keyed by attribute, with optional color code and reading ids.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using Newtonsoft.Json;

    public class StringReading
    {
        public long PK { get; set; }

        /// <summary>
        /// In JSON the names are shortened to attid, ID and v for AttributeID, CustomReading and
        /// VALUE; the other properties keep their C# names.
        /// </summary>
        [JsonProperty("attid")]
        public long? AttributeID { get; set; }

        public long? ColorCode { get; set; }

        public long? ReadingID { get; set; }

        public long? UniqueID { get; set; }

        [JsonProperty("ID")]
        public long? CustomReading { get; set; }

        [JsonProperty("v")]
        public string VALUE { get; set; }
    }
}
