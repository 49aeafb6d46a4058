/*
 * Holds one well test reading as a flat record of nullable fields, and its attributes control how
 * Newtonsoft.Json writes and reads it. The blob, button and dictionary members carry JsonIgnore,
 * so they are left out of the JSON. CreatedOn and ModifiedOn go through JsonUTCDateConverter, and
 * RecordDate is written and read under the name ReadingDate. ColorCodeDict builds a dictionary
 * from the ColorCodeBlob JSON text on first read and keeps it in a private field, so the blob and
 * the dictionary can drift apart after that first access.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DataEntities
{
    public class WellTest
    {
        /// <summary>
        /// Cache behind ColorCodeDict. Null means it is not built yet, and the getter fills it from
        /// ColorCodeBlob on the next read.
        /// </summary>
        private Dictionary<string, byte> _colorCodeDict;

        public long PK { get; set; }
        public string UUID { get; set; }
        public long? CalculationType { get; set; }
        /// <summary>
        /// Raw JSON object text mapping string keys to byte values. It is read only by the
        /// ColorCodeDict getter, and only while that getter's cache is null.
        /// </summary>
        [JsonIgnore]
        public string ColorCodeBlob { get; set; }
        public long? CalculationTypeID { get; set; }
        public long? CreatedBy { get; set; }
        public long? DataInputMethodID { get; set; }
        public long? AuthorityLevelID { get; set; }
        public long? FinalizedBy { get; set; }
        public long? IsFinalized { get; set; }
        public long? IsCompleted { get; set; }
        public long? IsValid { get; set; }
        public long? IsDeleted { get; set; }
        public long? IsSyncedToServer { get; set; }
        public long? ModifiedBy { get; set; }
        public long? ReadingNumber { get; set; }
        public long? WellID { get; set; }
        public long? WellTestID { get; set; }
        public long? Well { get; set; }
        public long? WellTestColorCode { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? CreatedOn { get; set; }
        public double? GasFluidRatio { get; set; }
        public double? GasOilRatio { get; set; }
        public double? GasProduction { get; set; }
        public double? GasProductionPerDay { get; set; }
        public long? MeasuredDuration { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public DateTime? ModifiedOn { get; set; }
        public double? OilProduction { get; set; }
        public double? OilProductionPerDay { get; set; }
        /// <summary>
        /// The JSON name differs from the property name, so payloads must carry this value as
        /// ReadingDate.
        /// </summary>
        [JsonProperty(PropertyName = "ReadingDate")]
        public DateTime? RecordDate { get; set; }
        public double? WaterCut { get; set; }
        public double? WaterProduction { get; set; }
        public double? WaterProduction_2 { get; set; }
        public double? WaterProductionPerDay { get; set; }
        public double? Choke { get; set; }
        public double? CasingPressure { get; set; }
        public double? TubingPressure { get; set; }
        public string Comments { get; set; }
        public string ReadingTime { get; set; }
        public long? ShouldSync { get; set; }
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
        /// Assigning a dictionary here does not rewrite ColorCodeBlob. Assigning null clears the
        /// cache, so the next read parses the blob again.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, byte> ColorCodeDict
        {
            get
            {
                if (_colorCodeDict == null)
                {
                    // Null, empty or whitespace-only text gives an empty dictionary without any
                    // parse attempt.
                    if (!string.IsNullOrWhiteSpace(ColorCodeBlob))
                    {
                        // For the text {"A":3} this gives one entry, A mapped to 3. Malformed JSON
                        // or a number outside 0 to 255 makes the deserializer throw, and the
                        // exception leaves the getter with the cache still null.
                        Dictionary<string, byte> myDict = JsonConvert.DeserializeObject<Dictionary<string, byte>>(ColorCodeBlob);
                        // The JSON literal null deserializes to a null dictionary. It is replaced
                        // by an empty one, so the getter never returns null.
                        if (myDict != null)
                        {
                            _colorCodeDict = myDict;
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

                // Later changes to ColorCodeBlob are not seen here until the cache is cleared
                // through the setter.
                return _colorCodeDict;
            }
            set
            {
                _colorCodeDict = value;
            }
        }
    }
}
