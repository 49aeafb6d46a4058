/*
 * Represents one LACT meter reading as a flat set of mostly nullable properties serialized with
 * Newtonsoft.Json: open and close readings and temperatures, gross and net volume, meter factor,
 * density, gravity, audit fields and numbered user fields. Attributes rename MeterID to
 * LACTMeterID in JSON, route the audit times through JsonUTCDateConverter, and drop the
 * colour-code pair and UserButton fields from JSON. ColorCodeDict lazily parses ColorCodeBlob into
 * _colorCodeDict on first read and serves that cached copy afterward. The blob therefore needs
 * setting before the dictionary is first read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    /// <summary>
    /// With no constructor, nullable properties start as null; PK, MeterID and ReadingNumber start
    /// at 0, and ReadingDate at DateTime.MinValue.
    /// </summary>
    public class LactMeterReading
    {
        public long PK { get; set; }
        public long? StopID { get; set; }
        public string UUID { get; set; }
        public System.Nullable<long> IsCompleted { get; set; }
        /// <summary>
        /// Serialized and deserialized under the JSON key LACTMeterID instead of the C# property
        /// name.
        /// </summary>
        [JsonProperty(PropertyName = "LACTMeterID")]
        public long MeterID { get; set; }
        public System.Nullable<long> CalculationTypeID { get; set; }
        public System.Nullable<long> AuthorityLevelID { get; set; }
        public System.Nullable<long> DataInputMethodID { get; set; }
        /// <summary>
        /// Not part of the JSON form. Inside this class, only the ColorCodeDict getter consumes it.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }
        /// <summary>
        /// Excluded from JSON as well. The setter swaps the cached dictionary without rewriting
        /// ColorCodeBlob, and setting null causes a fresh parse on the next read.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict
        {
            get
            {
                // Only an empty cache triggers parsing, so editing ColorCodeBlob after the
                // dictionary has been read has no effect until the cache is cleared.
                if (_colorCodeDict == null)
                {
                    // Blank input, whether null, empty or whitespace, gives an empty dictionary
                    // without calling the parser.
                    if (!String.IsNullOrWhiteSpace(this.ColorCodeBlob))
                    {
                        // The blob must be a JSON object with byte-sized values; for example,
                        // {"k":200} yields k→200. Invalid JSON or a value such as 300 throws
                        // before anything is cached, so the next read retries.
                        Dictionary<string, byte> colorCodeDict = JsonConvert.DeserializeObject<Dictionary<string, byte>>(this.ColorCodeBlob);
                        // Guards against the blob being the JSON literal null, which deserializes
                        // to null; the getter then hands back an empty dictionary instead.
                        if (colorCodeDict != null)
                            _colorCodeDict = colorCodeDict;
                        else
                            _colorCodeDict = new Dictionary<string, byte>();
                    }
                    else
                        _colorCodeDict = new Dictionary<string, byte>();
                }
                return _colorCodeDict;
            }
            set { _colorCodeDict = value; }
        }
        /// <summary>
        /// Holds the parsed dictionary for both accessors; null means "parse on next read".
        /// </summary>
        private Dictionary<string, byte> _colorCodeDict;
        public System.Nullable<long> FinalizedBy { get; set; }
        public System.Nullable<long> IsFinalized { get; set; }
        public System.Nullable<long> TicketsCount { get; set; }
        public long ReadingNumber { get; set; }
        /// <summary>
        /// Not routed through the UTC converter, so its DateTimeKind is kept as is when serialized.
        /// </summary>
        public System.DateTime ReadingDate { get; set; }
        public string ReadingTime { get; set; }
        public System.Nullable<long> ShouldSync { get; set; }
        public System.Nullable<long> ColorCode { get; set; }
        public System.Nullable<decimal> BaseSaltAndWater { get; set; }
        public System.Nullable<decimal> CloseReading { get; set; }
        public System.Nullable<decimal> CloseTemperature { get; set; }
        public System.Nullable<decimal> GrossVolume { get; set; }
        public System.Nullable<decimal> LactCompressibilityFactor { get; set; }
        public System.Nullable<decimal> LactDensity { get; set; }
        public System.Nullable<decimal> LactMeterFactor { get; set; }
        public System.Nullable<long> IsDeleted { get; set; }
        public System.Nullable<long> IsSyncedToServer { get; set; }
        public System.Nullable<decimal> NetVolume { get; set; }
        public System.Nullable<decimal> ObservedGravity { get; set; }
        public System.Nullable<decimal> ObservedTemperature { get; set; }
        public System.Nullable<decimal> OpenReading { get; set; }
        public System.Nullable<decimal> OpenTemperature { get; set; }
        public string Comments { get; set; }
        public System.Nullable<long> ModifiedBy { get; set; }
        public System.Nullable<long> CreatedBy { get; set; }
        /// <summary>
        /// Written as UTC by the converter; for example, 14:30 local at UTC−5 is written as 19:30
        /// UTC. Read without conversion.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public System.Nullable<System.DateTime> ModifiedOn { get; set; }
        /// <summary>
        /// Same UTC-on-write behaviour as ModifiedOn.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public System.Nullable<System.DateTime> CreatedOn { get; set; }
        public System.Nullable<decimal> UserDecimal1 { get; set; }
        public System.Nullable<decimal> UserDecimal2 { get; set; }
        public System.Nullable<decimal> UserDecimal3 { get; set; }
        public System.Nullable<decimal> UserDecimal4 { get; set; }
        public System.Nullable<decimal> UserDecimal5 { get; set; }
        public System.Nullable<long> UserInteger1 { get; set; }
        public System.Nullable<long> UserInteger2 { get; set; }
        public System.Nullable<long> UserInteger3 { get; set; }
        public System.Nullable<long> UserInteger4 { get; set; }
        public System.Nullable<long> UserInteger5 { get; set; }
        public string UserString1 { get; set; }
        public string UserString2 { get; set; }
        public string UserString3 { get; set; }
        public string UserString4 { get; set; }
        public string UserString5 { get; set; }
        public System.Nullable<long> UserPicklist1 { get; set; }
        public System.Nullable<long> UserPicklist2 { get; set; }
        public System.Nullable<long> UserPicklist3 { get; set; }
        public System.Nullable<long> UserPicklist4 { get; set; }
        public System.Nullable<long> UserPicklist5 { get; set; }
        public System.Nullable<System.DateTime> UserDate1 { get; set; }
        public System.Nullable<System.DateTime> UserDate2 { get; set; }
        public System.Nullable<System.DateTime> UserDate3 { get; set; }
        public System.Nullable<System.DateTime> UserDate4 { get; set; }
        public System.Nullable<System.DateTime> UserDate5 { get; set; }
        public System.Nullable<long> UserLookup1 { get; set; }
        public System.Nullable<long> UserLookup2 { get; set; }
        public System.Nullable<long> UserLookup3 { get; set; }
        public System.Nullable<long> UserLookup4 { get; set; }
        public System.Nullable<long> UserLookup5 { get; set; }
        public System.Nullable<long> UserBit1 { get; set; }
        public System.Nullable<long> UserBit2 { get; set; }
        public System.Nullable<long> UserBit3 { get; set; }
        public System.Nullable<long> UserBit4 { get; set; }
        public System.Nullable<long> UserBit5 { get; set; }
        /// <summary>
        /// The UserButton fields are ignored by Newtonsoft.Json, so they are never serialized and
        /// stay null after deserialization.
        /// </summary>
        [JsonIgnore]
        public System.Nullable<long> UserButton1 { get; set; }
        [JsonIgnore]
        public System.Nullable<long> UserButton2 { get; set; }
        [JsonIgnore]
        public System.Nullable<long> UserButton3 { get; set; }
        [JsonIgnore]
        public System.Nullable<long> UserButton4 { get; set; }
        [JsonIgnore]
        public System.Nullable<long> UserButton5 { get; set; }
    }
}
