/*
 * Holds one tank run ticket as flat, mostly nullable properties serialized by Newtonsoft.Json,
 * plus a color code dictionary built on demand. ColorCodeBlob and ColorCodeDict are both excluded
 * from JSON, so the blob is read only by the ColorCodeDict getter, which parses it on first access
 * and keeps the result in _colorCodeDict. CreatedOn and ModifiedOn go through JsonUTCDateConverter
 * when serialized.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class TankRunTicket
    {
        public long PK { get; set; }
        public string UUID { get; set; }
        public long? CalculationTypeID { get; set; }

        /// <summary>
        /// JSON text for a string-to-byte map; kept out of serialization and parsed only by the
        /// ColorCodeDict getter.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }

        public long? CreatedBy { get; set; }
        public long? DataInputMethodID { get; set; }
        public long? AuthorityLevelID { get; set; }
        public long? DataInputTypeID { get; set; }
        public long? DispositionID { get; set; }
        /// <summary>
        /// Yes/no values such as IsOilTicket, IsDeleted and IsFinalized are nullable longs, not
        /// bools, so null, zero and any other number can appear.
        /// </summary>
        public long? IsOilTicket { get; set; }
        public long? IsDeleted { get; set; }
        public long? IsCompleted { get; set; }
        public long? IsSyncedToServer { get; set; }
        public long? IsVolumeCorrected { get; set; }
        public long? IsWaterTicket { get; set; }
        public long? IsFinalized { get; set; }
        public long? FinalizedBy { get; set; }
        public long? ModifiedBy { get; set; }
        public long? PurchaserID { get; set; }
        public long? ReadingNumber { get; set; }
        public long? RunTicketTypeID { get; set; }
        public long? SealPosition { get; set; }
        public long? StopID { get; set; }
        /// <summary>
        /// TankID is not nullable, so a ticket whose tank was never set carries zero rather than
        /// null.
        /// </summary>
        public long TankID { get; set; }
        public long? TicketID { get; set; }
        public long? TransporterID { get; set; }
        public long? ValvePosition { get; set; }

        public long? TankRunTicketColorCode { get; set; }

        /// <summary>
        /// Only CreatedOn and ModifiedOn use JsonUTCDateConverter; TicketDate, AccountingDate and
        /// ReadingDate get the serializer's default date handling.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? CreatedOn { get; set; }

        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? ModifiedOn { get; set; }

        public DateTime? TicketDate { get; set; }
        public DateTime? AccountingDate { get; set; }
        /// <summary>
        /// Not nullable: an unset ReadingDate stays at DateTime.MinValue instead of null.
        /// </summary>
        public DateTime ReadingDate { get; set; }
        public decimal? APIGravity { get; set; }
        public decimal? BaseSaltAndWater { get; set; }
        public decimal? BottomClose { get; set; }
        public decimal? BottomOpen { get; set; }
        public decimal? GrossAdjOilVol { get; set; }
        public decimal? GrossOilVol { get; set; }
        public decimal? GrossWaterVol { get; set; }
        public decimal? NetOilVol { get; set; }
        public decimal? NetWaterVol { get; set; }
        public decimal? ObservedGravity { get; set; }
        public decimal? ObservedTemperature { get; set; }
        public decimal? ShrinkFactor { get; set; }
        public decimal? TemperatureClose { get; set; }
        public decimal? TemperatureOpen { get; set; }
        public decimal? TopClose { get; set; }
        public decimal? TopCloseVol { get; set; }
        public decimal? TopOpen { get; set; }
        public decimal? TopOpenVol { get; set; }
        public string Comments { get; set; }
        public string OffSealNumber { get; set; }
        public string OnSealNumber { get; set; }
        public string TicketTime { get; set; }
        public string TicketNumber { get; set; }

        public long? ShouldSync { get; set; }

        public string Disposition { get; set; }
        public long? EntityViewID { get; set; }
        public decimal? UserDecimal1 { get; set; }
        public decimal? UserDecimal2 { get; set; }
        public decimal? UserDecimal3 { get; set; }
        public decimal? UserDecimal4 { get; set; }
        public decimal? UserDecimal5 { get; set; }
        public long? UserInteger1 { get; set; }
        public long? UserInteger2 { get; set; }
        public long? UserInteger3 { get; set; }
        public long? UserInteger4 { get; set; }
        public long? UserInteger5 { get; set; }
        public string UserString1 { get; set; }
        public string UserString2 { get; set; }
        public string UserString3 { get; set; }
        public string UserString4 { get; set; }
        public string UserString5 { get; set; }
        public long? UserPicklist1 { get; set; }
        public long? UserPicklist2 { get; set; }
        public long? UserPicklist3 { get; set; }
        public long? UserPicklist4 { get; set; }
        public long? UserPicklist5 { get; set; }
        public DateTime? UserDate1 { get; set; }
        public DateTime? UserDate2 { get; set; }
        public DateTime? UserDate3 { get; set; }
        public DateTime? UserDate4 { get; set; }
        public DateTime? UserDate5 { get; set; }
        public long? UserLookup1 { get; set; }
        public long? UserLookup2 { get; set; }
        public long? UserLookup3 { get; set; }
        public long? UserLookup4 { get; set; }
        public long? UserLookup5 { get; set; }
        public long? UserBit1 { get; set; }
        public long? UserBit2 { get; set; }
        public long? UserBit3 { get; set; }
        public long? UserBit4 { get; set; }
        public long? UserBit5 { get; set; }

        /// <summary>
        /// The five UserButton values are ignored by JSON in both directions, unlike the other User
        /// fields above.
        /// </summary>
        [JsonIgnore]
        public long? UserButton1 { get; set; }

        [JsonIgnore]
        public long? UserButton2 { get; set; }

        [JsonIgnore]
        public long? UserButton3 { get; set; }

        [JsonIgnore]
        public long? UserButton4 { get; set; }

        [JsonIgnore]
        public long? UserButton5 { get; set; }

        /// <summary>
        /// Cache behind ColorCodeDict; null means not yet built, and the getter fills it on the
        /// next read.
        /// </summary>
        private Dictionary<string, byte> _colorCodeDict;

        /// <summary>
        /// Once built, the dictionary is kept: later changes to ColorCodeBlob are not seen, and
        /// edits to the dictionary are not written back into the blob.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict
        {
            get {
                if (_colorCodeDict == null)
                {
                    // Null, empty or whitespace-only blobs skip parsing and get an empty
                    // dictionary, so a completed read never returns null.
                    if (!string.IsNullOrWhiteSpace(ColorCodeBlob))
                    {
                        // For example {"a":3} yields one entry a mapped to 3. Malformed JSON or a
                        // number outside 0 to 255 makes the parse throw, leaving the cache null so
                        // the next read tries again.
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, byte>>(ColorCodeBlob);
                        // A blob holding the JSON literal null deserializes to null, which is
                        // replaced by an empty dictionary here.
                        if (temp != null)
                        {
                            _colorCodeDict = temp;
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
            // Assigning null clears the cache so the next read parses ColorCodeBlob again; any
            // other dictionary is returned as given.
            set
            {
                _colorCodeDict = value;
            }
        }
    }
}
