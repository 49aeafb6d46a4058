/*
 * Holds one water tank reading as a mutable record for Newtonsoft.Json, with draw, gauge and
 * ticket volumes, audit fields and numbered user slots. The color code pair works as in the oil
 * tank reading: ColorCodeBlob keeps raw JSON text out of serialization, and ColorCodeDict turns it
 * into a cached string-to-byte map on first read. Changes to the map stay in memory and are never
 * written back into ColorCodeBlob.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DataEntities
{
    public class SinglePhaseWaterTankReading
    {
        /// <summary>
        /// Backing cache of ColorCodeDict; it stays null until the first read or an assignment.
        /// </summary>
        Dictionary<string, Byte> _colorCodeDict;

        public long PK { get; set; }
        public long? StopID { get; set; }
        public string UUID { get; set; }

        /// <summary>
        /// Serialized under the key SinglePhaseTankID, the same key the oil tank reading uses for
        /// its TankID.
        /// </summary>
        [JsonProperty(PropertyName = "SinglePhaseTankID")]
        public long TankID { get; set; }
        public Int64? IsCompleted { get; set; }
        public Int64? CalculationTypeID { get; set; }
        public Int64? DataInputMethodID { get; set; }
        public Int64? AuthorityLevelID { get; set; }
        public Int64? FinalizedBy { get; set; }
        /// <summary>
        /// Declared among the status fields but, like the other blobs, excluded from JSON, so it
        /// must be filled by other means.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }
        public Int64? IsFinalized { get; set; }
        public Int64? TicketsCount { get; set; }
        public Int64 ReadingNumber { get; set; }
        public DateTime ReadingDate { get; set; }
        public string ReadingTime { get; set; }
        public Int64? ShouldSync { get; set; }
        public Int64? ShouldValidate { get; set; }
        public Int64? ColorCode { get; set; }
        public decimal? BottomClose { get; set; }
        public decimal? BottomOpen { get; set; }
        public decimal? WaterlAdjustmentVolume { get; set; }
        public Int64? IsDeleted { get; set; }
        public Int64? IsSyncedToServer { get; set; }
        public decimal? WaterDraw { get; set; }
        public decimal? WaterGaugeVolume { get; set; }
        public decimal? WaterRunTicketVolume { get; set; }
        public decimal? WaterTransferTicketVolume { get; set; }
        public string Comments { get; set; }
        public Int64? ModifiedBy { get; set; }
        public Int64? CreatedBy { get; set; }

        /// <summary>
        /// Only these two dates use JsonUTCDateConverter; ReadingDate and the UserDate fields use
        /// default handling.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? ModifiedOn { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? CreatedOn { get; set; }
        public decimal? UserDecimal1 { get; set; }
        public decimal? UserDecimal2 { get; set; }
        public decimal? UserDecimal3 { get; set; }
        public decimal? UserDecimal4 { get; set; }
        public decimal? UserDecimal5 { get; set; }
        public Int64? UserInteger1 { get; set; }
        public Int64? UserInteger2 { get; set; }
        public Int64? UserInteger3 { get; set; }
        public Int64? UserInteger4 { get; set; }
        public Int64? UserInteger5 { get; set; }
        public string UserString1 { get; set; }
        public string UserString2 { get; set; }
        public string UserString3 { get; set; }
        public string UserString4 { get; set; }
        public string UserString5 { get; set; }
        public Int64? UserPicklist1 { get; set; }
        public Int64? UserPicklist2 { get; set; }
        public Int64? UserPicklist3 { get; set; }
        public Int64? UserPicklist4 { get; set; }
        public Int64? UserPicklist5 { get; set; }
        public DateTime? UserDate1 { get; set; }
        public DateTime? UserDate2 { get; set; }
        public DateTime? UserDate3 { get; set; }
        public DateTime? UserDate4 { get; set; }
        public DateTime? UserDate5 { get; set; }
        public Int64? UserLookup1 { get; set; }
        public Int64? UserLookup2 { get; set; }
        public Int64? UserLookup3 { get; set; }
        public Int64? UserLookup4 { get; set; }
        public Int64? UserLookup5 { get; set; }
        public Int64? UserBit1 { get; set; }
        public Int64? UserBit2 { get; set; }
        public Int64? UserBit3 { get; set; }
        public Int64? UserBit4 { get; set; }
        public Int64? UserBit5 { get; set; }

        /// <summary>
        /// The UserButton slots are dropped from JSON, so their values are lost when a reading goes
        /// through serialization.
        /// </summary>
        [JsonIgnore]
        public Int64? UserButton1 { get; set; }
        [JsonIgnore]
        public Int64? UserButton2 { get; set; }
        [JsonIgnore]
        public Int64? UserButton3 { get; set; }
        [JsonIgnore]
        public Int64? UserButton4 { get; set; }
        [JsonIgnore]
        public Int64? UserButton5 { get; set; }

        /// <summary>
        /// Excluded from JSON too; the parsed map never leaves the object through serialization.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Byte> ColorCodeDict
        {
            get
            {
                // Once cached, the map is reused, and a later change to ColorCodeBlob only takes
                // effect after assigning null here.
                if (this._colorCodeDict == null)
                {
                    if (!String.IsNullOrWhiteSpace(this.ColorCodeBlob))
                    {
                        // Each value has to fit a Byte, 0 to 255. For example, {"WaterDraw":1}
                        // gives one entry, WaterDraw mapped to 1, while bad JSON or a value such
                        // as 999 throws.
                        var tempDict = JsonConvert.DeserializeObject<Dictionary<string, Byte>>(this.ColorCodeBlob);
                        // Text that is just null yields a null result, which is swapped for an
                        // empty map so the getter returns a usable object.
                        if (tempDict != null)
                        {
                            this._colorCodeDict = tempDict;
                        }
                        else
                        {
                            this._colorCodeDict = new Dictionary<string, Byte>();
                        }
                    }
                    else
                    {
                        // A null or whitespace blob gives an empty cached map rather than null.
                        this._colorCodeDict = new Dictionary<string, Byte>();
                    }
                }

                return this._colorCodeDict;
            }
            set
            {
                // Setting null forces a fresh parse on the next read; setting a map does not
                // update ColorCodeBlob.
                this._colorCodeDict = value;
            }
        }     
    }
}
