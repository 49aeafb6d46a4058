/*
 * Holds one tank reading as a flat set of mostly nullable properties that Newtonsoft.Json maps to
 * and from JSON. Attributes shape the JSON form: TankID travels under the key DualPhaseTankID, and
 * the two audit timestamps pass through JsonUTCDateConverter. The colour-code pair and the five
 * UserButton values are left out of JSON entirely. The only logic is the ColorCodeDict getter,
 * which parses the ColorCodeBlob string into a dictionary on first read and caches it in
 * _colorCodeDict. Because both properties share that field, ColorCodeBlob must be set before the
 * dictionary is first read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
 
namespace TordeLio.OBTARO.DataEntities
{
    /// <summary>
    /// There is no constructor, so each nullable property starts as null. PK, TankID and
    /// ReadingNumber start at 0, and ReadingDate at DateTime.MinValue, until they are assigned or
    /// deserialized.
    /// </summary>
    public class DualPhaseOilWaterTankReading
    {
        public long PK { get; set; }
        public long? StopID { get; set; }
        public string UUID { get; set; }
        public System.Nullable<long> IsCompleted { get; set; }
        /// <summary>
        /// Newtonsoft.Json writes and reads this value under the key DualPhaseTankID instead of the
        /// C# property name.
        /// </summary>
        [JsonProperty(PropertyName = "DualPhaseTankID")]
        public long TankID { get; set; }
        public System.Nullable<long> CalculationTypeID { get; set; }
        public System.Nullable<long> AuthorityLevelID { get; set; }
        /// <summary>
        /// Ignored by Newtonsoft.Json, so the raw blob is neither serialized nor filled from JSON.
        /// Within this class, only the ColorCodeDict getter reads it.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }
        /// <summary>
        /// Also kept out of JSON. Assigning a dictionary replaces the cache without updating
        /// ColorCodeBlob, so the two can disagree. Assigning null makes the next read parse the
        /// blob again.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict 
        { 
            get
            {
                // Parsing runs only while the cache is null, so changes to ColorCodeBlob after the
                // first read are not seen until the cache is cleared.
                if (this._colorCodeDict == null)
                {
                    // A null, empty or whitespace-only blob skips parsing and yields a new empty
                    // dictionary rather than null.
                    if (!String.IsNullOrWhiteSpace(this.ColorCodeBlob))
                    {
                        // Expects a JSON object whose values fit in a byte; for example,
                        // {"a":3,"b":7} gives two entries, a→3 and b→7. Malformed text or a number
                        // outside 0–255 makes Newtonsoft throw, which leaves the cache null, so
                        // the next read tries again.
                        Dictionary<string,byte> colorCodeDict = JsonConvert.DeserializeObject<Dictionary<string,byte>>(this.ColorCodeBlob);
                        // The literal JSON text null deserializes to null. Substituting an empty
                        // dictionary means the getter returns a non-null dictionary whenever it
                        // does not throw.
                        if (colorCodeDict != null)
                            this._colorCodeDict = colorCodeDict;
                        else
                            this._colorCodeDict = new Dictionary<string,byte>();
                    }
                    else
                        this._colorCodeDict = new Dictionary<string,byte>();
                }
                return this._colorCodeDict;
            }
            set { this._colorCodeDict = value; }
        }
        /// <summary>
        /// Cache shared by the ColorCodeDict getter and setter; null means the blob has not been
        /// parsed yet.
        /// </summary>
        private Dictionary<string, byte> _colorCodeDict;
        public System.Nullable<long> TicketsCount { get; set; }
        public System.Nullable<long> DataInputMethodID { get; set; }
        public System.Nullable<long> FinalizedBy { get; set; }
        public System.Nullable<long> IsFinalized { get; set; }
        public long ReadingNumber { get; set; }
        /// <summary>
        /// Unlike CreatedOn and ModifiedOn, this has no converter, so it is serialized with its
        /// DateTimeKind untouched.
        /// </summary>
        public System.DateTime ReadingDate { get; set; }
        public string ReadingTime { get; set; }
        public System.Nullable<long> ShouldSync { get; set; }
        public System.Nullable<long> ColorCode { get; set; }
        public System.Nullable<long> ShouldValidate { get; set; }
        public System.Nullable<long> TankReading { get; set; }
        public System.Nullable<decimal> BottomClose { get; set; }
        public System.Nullable<decimal> BottomOpen { get; set; }
        public System.Nullable<decimal> OilAdjustmentVolume { get; set; }
        public System.Nullable<decimal> OilgaugeVolume { get; set; }
        public System.Nullable<decimal> OilProduction { get; set; }
        public System.Nullable<decimal> OilRunTicketVolume { get; set; }
        public System.Nullable<decimal> OilTransferTicketVolume { get; set; }
        public System.Nullable<decimal> TopClose { get; set; }
        public System.Nullable<decimal> TopOpen { get; set; }
        public System.Nullable<decimal> WaterlAdjustmentVolume { get; set; }
        public System.Nullable<decimal> WaterDraw { get; set; }
        public System.Nullable<decimal> WaterGaugeVolume { get; set; }
        public System.Nullable<decimal> WaterRunTicketVolume { get; set; }
        public System.Nullable<decimal> WaterTransferTicketVolume { get; set; }
        public System.Nullable<long> IsDeleted { get; set; }
        public System.Nullable<long> IsSyncedToServer { get; set; }
        public string Comments { get; set; }
        public System.Nullable<long> ModifiedBy { get; set; }
        public System.Nullable<long> CreatedBy { get; set; }
        /// <summary>
        /// On write, the converter calls ToUniversalTime, so a Local value of 10:00 on a machine at
        /// UTC+2 is written as 08:00 UTC. On read, the value is deserialized without any shift.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public System.Nullable<System.DateTime> ModifiedOn { get; set; }
        /// <summary>
        /// Handled the same way as ModifiedOn: shifted to UTC when written, read back as is.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public System.Nullable<System.DateTime> CreatedOn { get; set; }
        public System.Nullable<decimal> GravityTemperature { get; set; }
        public System.Nullable<decimal> ObservedGravity { get; set; }
        public System.Nullable<decimal> SandWPct { get; set; }
        public System.Nullable<decimal> TemperatureOfLiquid { get; set; }
        public System.Nullable<decimal> TotalLiquid { get; set; }
        public string EditHistory { get; set; }
        public System.Nullable<decimal> CorrectedGravity { get; set; }
        public System.Nullable<decimal> NetOilVolume { get; set; }
        public System.Nullable<decimal> ConversionFactor { get; set; }
        public System.Nullable<decimal> UserDecimal1 { get; set; }
        public System.Nullable<decimal> UserDecimal2 { get; set; }
        public System.Nullable<decimal> UserDecimal3 { get; set; }
        public System.Nullable<decimal> UserDecimal4 { get; set; }
        public System.Nullable<decimal> UserDecimal5 { get; set; }
        public System.Nullable<decimal> UserDecimal6 { get; set; }
        public System.Nullable<decimal> UserDecimal7 { get; set; }
        public System.Nullable<decimal> UserDecimal8 { get; set; }
        public System.Nullable<decimal> UserDecimal9 { get; set; }
        public System.Nullable<decimal> UserDecimal10 { get; set; }
        public System.Nullable<decimal> UserDecimal11 { get; set; }
        public System.Nullable<decimal> UserDecimal12 { get; set; }
        public System.Nullable<decimal> UserDecimal13 { get; set; }
        public System.Nullable<decimal> UserDecimal14 { get; set; }
        public System.Nullable<decimal> UserDecimal15 { get; set; }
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
        /// The five UserButton properties are skipped by Newtonsoft.Json in both directions, so
        /// they never appear in output and stay null on deserialized objects.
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
