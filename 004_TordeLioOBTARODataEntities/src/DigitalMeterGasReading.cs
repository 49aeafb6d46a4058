/*
 * Holds one meter reading with volume, BTU values, audit fields and five generic slots for each
 * value kind. A string-to-byte map is kept as JSON text in ColorCodeBlob, and ColorCodeDict parses
 * that text on first read and caches the result. The blob, the dictionary and the button slots are
 * all marked JsonIgnore, so they take no part in JSON round trips.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class DigitalMeterGasReading
    {
        public long PK { get; set; }
        public long? StopID { get; set; }
        public string UUID { get; set; }
        [JsonProperty(PropertyName = "DigitalMeterID")]
        public long DigitalMeterID { get; set; }        
        public Nullable<long> IsCompleted { get; set; }
        public Nullable<long> IsDeleted { get; set; }
        public Nullable<long> IsSyncedToServer { get; set; }
        public Nullable<long> AuthorityLevelID { get; set; }
        public Nullable<long> CalculationTypeID { get; set; }
        public Nullable<long> DataInputMethodID { get; set; }
        public Nullable<long> FinalizedBy { get; set; }
        public Nullable<long> IsFinalized { get; set; }
        /// <summary>
        /// ReadingNumber and ReadingDate are not nullable, so an absent value reads as 0 or
        /// DateTime.MinValue.
        /// </summary>
        public long ReadingNumber { get; set; }
        /// <summary>
        /// Raw JSON text of a string-to-byte map; only the ColorCodeDict getter reads it.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }
        public DateTime ReadingDate { get; set; }
        public string ReadingTime { get; set; }
        public Nullable<long> ShouldSync { get; set; }        
        public Nullable<long> ColorCode { get; set; }        
        public Nullable<decimal> Volume { get; set; }
        public Nullable<long> VolumeBTU { get; set; }
        public Nullable<decimal> BTUFactor { get; set; }
        public string Comments { get; set; }
        public Nullable<long> ModifiedBy { get; set; }
        public Nullable<long> CreatedBy { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public Nullable<System.DateTime> ModifiedOn { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public Nullable<System.DateTime> CreatedOn { get; set; }        
        public Nullable<decimal> UserDecimal1 { get; set; }        
        public Nullable<decimal> UserDecimal2 { get; set; }
        public Nullable<decimal> UserDecimal3 { get; set; }
        public Nullable<decimal> UserDecimal4 { get; set; }
        public Nullable<decimal> UserDecimal5 { get; set; }
        public Nullable<long> UserInteger1 { get; set; }
        public Nullable<long> UserInteger2 { get; set; }
        public Nullable<long> UserInteger3 { get; set; }
        public Nullable<long> UserInteger4 { get; set; }
        public Nullable<long> UserInteger5 { get; set; }
        public string UserString1 { get; set; }
        public string UserString2 { get; set; }
        public string UserString3 { get; set; }
        public string UserString4 { get; set; }
        public string UserString5 { get; set; }
        public Nullable<long> UserPicklist1 { get; set; }
        public Nullable<long> UserPicklist2 { get; set; }
        public Nullable<long> UserPicklist3 { get; set; }
        public Nullable<long> UserPicklist4 { get; set; }
        public Nullable<long> UserPicklist5 { get; set; }
        public Nullable<DateTime> UserDate1 { get; set; }
        public Nullable<DateTime> UserDate2 { get; set; }
        public Nullable<DateTime> UserDate3 { get; set; }
        public Nullable<DateTime> UserDate4 { get; set; }
        public Nullable<DateTime> UserDate5 { get; set; }
        public Nullable<long> UserLookup1 { get; set; }
        public Nullable<long> UserLookup2 { get; set; }
        public Nullable<long> UserLookup3 { get; set; }
        public Nullable<long> UserLookup4 { get; set; }
        public Nullable<long> UserLookup5 { get; set; }
        public Nullable<long> UserBit1 { get; set; }
        public Nullable<long> UserBit2 { get; set; }
        public Nullable<long> UserBit3 { get; set; }
        public Nullable<long> UserBit4 { get; set; }
        public Nullable<long> UserBit5 { get; set; }
        /// <summary>
        /// The five button slots are excluded from JSON, unlike the other User* slots.
        /// </summary>
        [JsonIgnore]
        public Nullable<long> UserButton1 { get; set; }
        [JsonIgnore]
        public Nullable<long> UserButton2 { get; set; }
        [JsonIgnore]
        public Nullable<long> UserButton3 { get; set; }
        [JsonIgnore]
        public Nullable<long> UserButton4 { get; set; }
        [JsonIgnore]
        public Nullable<long> UserButton5 { get; set; }

        /// <summary>
        /// Cache behind ColorCodeDict; null means the map has not been built yet.
        /// </summary>
        private Dictionary<string, byte> _colorCodeDict;
        /// <summary>
        /// The map is built from ColorCodeBlob once and then reused, so later changes to the blob
        /// are not seen until the cache is cleared by assigning null. The same instance is returned
        /// on each read, so a caller's edits persist in memory but are never written back to the
        /// blob.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict
        {
            get
            {
                if (_colorCodeDict == null)
                {
                    // Null, empty or whitespace-only text yields an empty map, never null, so a
                    // caller can look up keys without a null check.
                    if (!string.IsNullOrWhiteSpace(ColorCodeBlob))
                    {
                        // For example, the text {"a":2} gives one entry mapping a to 2. Malformed
                        // text makes Newtonsoft throw here, and the cache stays null.
                        Dictionary<string, byte> ColorCodes = JsonConvert.DeserializeObject<Dictionary<string, byte>>(ColorCodeBlob);
                        // The text null deserializes to null, which is replaced by an empty map.
                        if (ColorCodes != null)
                        {
                            _colorCodeDict = ColorCodes;
                        }
                        else
                        {
                            _colorCodeDict = new Dictionary<string, byte>();
                        }
                    }
                    else
                    {
                        _colorCodeDict = new Dictionary<string, byte>();
                    }
                }
                return _colorCodeDict;
            }
            set
            {
                // Assigning null clears the cache, so the next read parses ColorCodeBlob again.
                _colorCodeDict = value;
            }
        }       
    }
}
