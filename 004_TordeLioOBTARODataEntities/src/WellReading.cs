/*
 * Holds one well reading as flat, mostly nullable properties serialized by Newtonsoft.Json, plus a
 * color code dictionary built on demand. ColorCodeBlob and ColorCodeDict are both excluded from
 * JSON, so the blob reaches callers only through the ColorCodeDict getter, which parses it on
 * first access and caches the result in _colorCodeDict. CreatedOn and ModifiedOn are converted
 * through JsonUTCDateConverter during serialization.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class WellReading
    {
        public long PK { get; set; }
        public long? StopID { get; set; }
        public string UUID { get; set; }
        public long? CalculationTypeID { get; set; }

        /// <summary>
        /// JSON text for a string-to-byte map; excluded from serialization and read only by the
        /// ColorCodeDict getter.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }

        public long? DowntimesCount { get; set; }
        public long? CreatedBy { get; set; }
        public long? DataInputMethodID { get; set; }
        public long? AuthorityLevelID { get; set; }
        public long? DeliveryConfigurationID { get; set; }
        public long? DownTimeReasonID { get; set; }
        public long? DownTimeSubReasonID { get; set; }
        public long? FinalizedBy { get; set; }
        /// <summary>
        /// IsCompleted, IsFinalized, IsDeleted, IsSyncedToServer and ShouldSync are nullable longs
        /// rather than bools, so null, zero and other numbers can all occur.
        /// </summary>
        public long? IsCompleted { get; set; }
        public long? IsFinalized { get; set; }
        public long? ModifiedBy { get; set; }
        public long? ProducingMethodID { get; set; }
        public long? IsDeleted { get; set; }
        public long? IsSyncedToServer { get; set; }
        public long? TicketsCount { get; set; }
        public long? ReadingNumber { get; set; }
        public long? ShouldSync { get; set; }
        public long? TimeFlowed { get; set; }
        public long? WellID { get; set; }
        public long? WellReadingID { get; set; }
        public long? Well { get; set; }

        public long? WellColorCode { get; set; }

        /// <summary>
        /// Only CreatedOn and ModifiedOn use JsonUTCDateConverter; ReadingDate and the user dates
        /// keep the serializer's default handling.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? CreatedOn { get; set; }

        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Nullable here, so an unset ReadingDate serializes as null.
        /// </summary>
        public DateTime? ReadingDate { get; set; }
        public decimal? CasingPressure { get; set; }
        public decimal? CasingPressure2 { get; set; }
        public decimal? TubingPressure2 { get; set; }
        public decimal? WellInjectionPressure { get; set; }
        public decimal? PumpIntakePressure { get; set; }
        public decimal? MotorSpeed { get; set; }
        public decimal? MotorTemp { get; set; }
        public decimal? ChokeSize { get; set; }
        public long? DownTime { get; set; }
        public decimal? TubingPressure { get; set; }
        public string Comments { get; set; }
        public string DownTimeComments { get; set; }
        public string ReadingTime { get; set; }
        public decimal? ChemicalInjectionPoint { get; set; }
        public decimal? ChemicalInjectionRate { get; set; }
        public decimal? ChokeSet { get; set; }
        public decimal? CO2Concentration { get; set; }
        public decimal? FlowlinePressure { get; set; }
        public decimal? H2SConcentration { get; set; }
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
        /// fields.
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

        public string Remarks { get; set; }
        public decimal? SecondaryChoke { get; set; }
        public string WellStatus { get; set; }

        public decimal? CasingPressure3 { get; set; }

        /// <summary>
        /// Cache behind ColorCodeDict; null means not yet built.
        /// </summary>
        private Dictionary<string, byte> _colorCodeDict;

        /// <summary>
        /// The dictionary is built at most once per cache: later changes to ColorCodeBlob are not
        /// picked up, and edits to the dictionary do not update the blob.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict
        {
            get {
                if (_colorCodeDict == null)
                {
                    // A null, empty or whitespace-only blob yields an empty dictionary without
                    // parsing, so a completed read never returns null.
                    if (!string.IsNullOrWhiteSpace(ColorCodeBlob))
                    {
                        // For example {"a":3} yields one entry a mapped to 3. Malformed JSON or a
                        // number outside 0 to 255 throws, and the cache stays null so the next
                        // read retries.
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, byte>>(ColorCodeBlob);
                        // The JSON literal null deserializes to null, which is replaced by an
                        // empty dictionary.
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
            // Setting null clears the cache and forces a fresh parse of ColorCodeBlob on the next
            // read; a non-null dictionary is returned as given.
            set
            {
                _colorCodeDict = value;
            }
        }

        public decimal? StrokesPerMin { get; set; }
    }
}
