/*
 * Holds one odometer-style meter reading exchanged as JSON. It extends BaseMeter with open and
 * close readings and temperatures, gravity, salt-and-water, LACT factors and gross and net
 * volumes, plus blocks of user-defined fields. Every value-type member is nullable, so a field
 * missing from the payload stays null instead of defaulting to zero. Its OnError hook swallows
 * errors on individual members, so one malformed value does not abort the whole object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class OdometerMeterReading : BaseMeter
    {
        public long? OdometerMeterID { get; set; }
        public string UUID { get; set; }
        public decimal? APIGravity { get; set; }
        public decimal? BaseSaltAndWater { get; set; }
        public decimal? CloseReading { get; set; }
        public decimal? CloseTemperature { get; set; }
        public decimal? GrossVolume { get; set; }
        public decimal? LactComprssibilityFactor { get; set; }
        public decimal? LactDensity { get; set; }
        public decimal? LactMeterFactor { get; set; }
        public decimal? NetVolume { get; set; }
        public decimal? ObservedGravity { get; set; }
        public decimal? ObservedTemperature { get; set; }
        public decimal? OpenReading { get; set; }
        public decimal? OpenTemperature { get; set; }
        /// <summary>
        /// Five generic slots each for decimals, integers, strings, picklist ids and dates. The
        /// model gives them no meaning, so what they hold is settled by whatever produces and
        /// consumes the payload.
        /// </summary>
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
        public String UserString1 { get; set; }
        public String UserString2 { get; set; }
        public String UserString3 { get; set; }
        public String UserString4 { get; set; }
        public String UserString5 { get; set; }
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

        /// <summary>
        /// Json.NET calls this when reading or writing a member of this object fails. Marking the
        /// error handled lets it carry on, and the failed property keeps its null default.
        /// </summary>
        [OnError]
        internal void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }
    }
}
