/*
 * Holds one digital meter reading with a single volume, audit fields and five generic slots per
 * value type. A string-to-byte map is stored as JSON text in ColorCodeBlob and is turned into a
 * dictionary by ColorCodeDict the first time it is read, then kept. The blob, the dictionary and
 * the five button slots carry JsonIgnore, so JSON serialization neither writes nor fills them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class DigitalMeterOilWaterReading
    {
        public long PK { get; set; }
        public long? StopID { get; set; }
        public string UUID { get; set; }
        /// <summary>
        /// Unlike in the gas reading, DigitalMeterID has no explicit JSON name, so the property
        /// name itself is the key.
        /// </summary>
        public long DigitalMeterID { get; set; }
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }
        public Nullable<long> IsCompleted { get; set; }
        public Nullable<long> AuthorityLevelID { get; set; }
        public Nullable<long> CalculationTypeID { get; set; }
        public Nullable<long> DataInputMethodID { get; set; }
        public Nullable<long> FinalizedBy { get; set; }
        public Nullable<long> IsFinalized { get; set; }
        /// <summary>
        /// This member is not nullable, so an absent value leaves 0 here and DateTime.MinValue in
        /// ReadingDate.
        /// </summary>
        public long ReadingNumber { get; set; }
        public DateTime ReadingDate { get; set; }
        public Nullable<long> IsDeleted { get; set; }
        public Nullable<long> IsSyncedToServer { get; set; }
        public string ReadingTime { get; set; }
        public Nullable<long> ShouldSync { get; set; }        
        public Nullable<long> ColorCode { get; set; }        
        /// <summary>
        /// Volume is the only measured quantity here; this class has no BTU members.
        /// </summary>
        public Nullable<decimal> Volume { get; set; }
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
        /// The button slots stay out of JSON, while the other User* slots are serialized.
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
        /// Backing cache for ColorCodeDict; it stays null until the first read or an explicit set.
        /// </summary>
        private Dictionary<string, byte> _colorCodeDict;
        /// <summary>
        /// ColorCodeBlob is parsed at most once per cache fill, and the same instance is handed
        /// back afterwards. Editing ColorCodeBlob after that has no effect until null is assigned
        /// here, and edits to the returned map are not copied into the blob.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict
        {
            get
            {
                if (_colorCodeDict == null)
                {
                    // A blank blob gives an empty map rather than null.
                    if (!string.IsNullOrWhiteSpace(ColorCodeBlob))
                    {
                        // For example, the text {"a":3} yields a map with key a and value 3, and
                        // keys are compared case-sensitively by the default comparer. Invalid JSON
                        // throws from this call and leaves the cache unset, so the next read tries
                        // again.
                        Dictionary<string, byte> ColorCodes = JsonConvert.DeserializeObject<Dictionary<string, byte>>(ColorCodeBlob);
                        // JSON null yields a null result, which is swapped for an empty map.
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
                // An assigned value replaces the cache as given; nothing copies it or updates
                // ColorCodeBlob.
                _colorCodeDict = value;
            }
        }
    }
}
