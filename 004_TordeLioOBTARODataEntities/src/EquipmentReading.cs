/*
 * Represents a single equipment reading as a flat set of mostly nullable properties that
 * Newtonsoft.Json maps to JSON: downtime and its reason, daily rate, fuel use, audit fields and a
 * block of numbered user fields. Attributes set the JSON shape: the colour-code pair and the
 * UserButton fields are left out, and the two audit times pass through JsonUTCDateConverter.
 * ColorCodeDict and _colorCodeDict form a lazy cache over ColorCodeBlob. The blob has to be in
 * place before the dictionary is first read, because that read parses it and later reads return
 * the cached result.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class EquipmentReading
    {
        public long PK { get; set; }
        public long? StopID { get; set; }
        public string UUID { get; set; }
        public System.Nullable<long> CalculationTypeID { get; set; }
        public System.Nullable<long> CreatedBy { get; set; }
        public System.Nullable<long> DataInputMethodID { get; set; }
        public System.Nullable<long> DownTime { get; set; }
        public System.Nullable<long> DownTimeReasonID { get; set; }
        public long EquipmentID { get; set; }
        public System.Nullable<long> AuthorityLevelID { get; set; }
        public System.Nullable<long> EquipmentReadingID { get; set; }
        /// <summary>
        /// Ignored by Newtonsoft.Json, so the blob is neither written nor filled from JSON. In this
        /// class, only the ColorCodeDict getter reads it.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }
        /// <summary>
        /// Also kept out of JSON. Assigning it overwrites the cached dictionary but leaves
        /// ColorCodeBlob as it was. Assigning null forces the next read to parse the blob again.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict
        {
            get
            {
                // The parse runs only while the cache is empty, so a blob changed after the first
                // read is ignored until the cache is reset.
                if (_colorCodeDict == null)
                {
                    // A null, empty or whitespace blob goes straight to a new empty dictionary.
                    if (!String.IsNullOrWhiteSpace(this.ColorCodeBlob))
                    {
                        // For {"x":1} this yields one entry, x→1. Bad JSON or a number outside a
                        // byte's 0–255 range throws; the cache then stays null, so the next read
                        // tries again.
                        Dictionary<string, byte> colorCodeDict = JsonConvert.DeserializeObject<Dictionary<string, byte>>(this.ColorCodeBlob);
                        // The JSON text null parses to null. Replacing it with an empty dictionary
                        // means callers always get a usable dictionary when no exception occurs.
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
        private Dictionary<string, byte> _colorCodeDict;
        public System.Nullable<long> FinalizedBy { get; set; }
        public System.Nullable<long> IsCompleted { get; set; }
        public System.Nullable<long> IsDeleted { get; set; }
        public System.Nullable<long> IsSyncedToServer { get; set; }
        public System.Nullable<long> IsFinalized { get; set; }
        public System.Nullable<long> ModifiedBy { get; set; }
        public long ReadingNumber { get; set; }
        public System.Nullable<long> ShouldSync { get; set; }
        public System.Nullable<long> Equipment { get; set; }
        public System.Nullable<long> EquipmentColorCode { get; set; }
        /// <summary>
        /// The converter writes this value as UTC via ToUniversalTime; reads pass through
        /// unchanged.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public System.Nullable<System.DateTime> CreatedOn { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public System.Nullable<System.DateTime> ModifiedOn { get; set; }
        /// <summary>
        /// Unlike CreatedOn and ModifiedOn, this has no converter. Being non-nullable, it is
        /// DateTime.MinValue until set.
        /// </summary>
        public System.DateTime ReadingDate { get; set; }
        public System.Nullable<decimal> DailyRate { get; set; }
        public System.Nullable<decimal> FuelUse { get; set; }
        public string Comments { get; set; }
        public string ReadingTime { get; set; }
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
        /// The five UserButton properties are skipped by Newtonsoft.Json when writing and reading,
        /// so they are never sent and remain null on deserialized objects.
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
