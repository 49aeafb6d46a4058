/*
 * Typed attribute values for a custom reading. Each value class carries the reading's key, the
 * attribute key and one value of its own type.
 */
using Newtonsoft.Json;
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class CustomBase : ReadingType
    {
        public long ID { get; set; }
        public long ReadingID { get; set; }
        /// <summary>
        /// Maps the short JSON key "attid" to this property, so payloads must use "attid" and not
        /// "AttributeID".
        /// </summary>
        [JsonProperty("attid")]
        public long AttributeID { get; set; }
    }

    /// <summary>
    /// Each subclass except ReadingText maps its value to JSON key "v".
    /// </summary>
    public class ReadingBit : CustomBase
    {
        [JsonProperty("v")]
        public Nullable<long> Value { get; set; }
    }
    public class ReadingDecimal : CustomBase
    {
        /// <summary>
        /// Held as double, unlike the decimal fields elsewhere, so decimal fractions can round.
        /// </summary>
        [JsonProperty("v")]
        public Nullable<double> Value { get; set; }
    }
    public class ReadingInteger : CustomBase
    {
        [JsonProperty("v")]
        public Nullable<long> Value { get; set; }
    }
    public class ReadingString : CustomBase
    {
        [JsonProperty("v")]
        public string Value { get; set; }
    }
    public class ReadingDatetime : CustomBase
    {
        [JsonProperty("v")]
        public Nullable<DateTime> Value { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attribute, so its value binds to the JSON key "Value" rather than "v".
    /// </summary>
    public class ReadingText : CustomBase
    {
        public string Value { get; set; }
    }
}
