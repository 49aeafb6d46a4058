/*
 * LACT meter reading. It records open and close readings and temperatures, gravity, sediment and
 * water, the meter factor, density and compressibility, and gross and net volume, with
 * five-per-kind user slots. It derives straight from ReadingType and not from BaseMeter, so it has
 * its own ID, UUID and meter key. Every field is nullable, and an error on any field is swallowed
 * by OnError.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Runtime.Serialization;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class LACTMeterReading : ReadingType
    { 
        /// <summary>
        /// The stop object and the LACT meter are separate keys, and both are optional.
        /// </summary>
        public Nullable<long> StopObjectID { get; set; }
        public string UUID { get; set; }
        public Nullable<long> ID { get; set; }
        public Nullable<long> LACTMeterID { get; set; }
        public Nullable<decimal> APIGravity { get; set; }
        public Nullable<decimal> BaseSaltAndWater { get; set; }
        /// <summary>
        /// The close and open readings sit side by side. Nothing in this class computes the gross
        /// volume from them.
        /// </summary>
        public Nullable<decimal> CloseReading { get; set; }
        public Nullable<decimal> CloseTemperature { get; set; }   
        /// <summary>
        /// Gross and net volume are carried as supplied. Neither is derived here from the factors
        /// below.
        /// </summary>
        public Nullable<decimal> GrossVolume { get; set; }
        /// <summary>
        /// The JSON key must match this spelling, apart from case, or the value stays null.
        /// </summary>
        public Nullable<decimal> LactComprssibilityFactor { get; set; }
        public Nullable<decimal> LactDensity { get; set; }
        public Nullable<decimal> LactMeterFactor { get; set; }
        public Nullable<decimal> NetVolume { get; set; }
        public Nullable<decimal> ObservedGravity { get; set; }
        public Nullable<decimal> ObservedTemperature { get; set; }
        public Nullable<decimal> OpenReading { get; set; }
        public Nullable<decimal> OpenTemperature { get; set; }
        /// <summary>
        /// Five slots each of the decimal, integer, string, picklist, date and bit kinds.
        /// </summary>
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
        public Nullable<System.DateTime> UserDate1 { get; set; }
        public Nullable<System.DateTime> UserDate2 { get; set; }
        public Nullable<System.DateTime> UserDate3 { get; set; }
        public Nullable<System.DateTime> UserDate4 { get; set; }
        public Nullable<System.DateTime> UserDate5 { get; set; }
        /// <summary>
        /// Bit slots are nullable long, not bool.
        /// </summary>
        public Nullable<long> UserBit1 { get; set; }
        public Nullable<long> UserBit2 { get; set; }
        public Nullable<long> UserBit3 { get; set; }
        public Nullable<long> UserBit4 { get; set; }
        public Nullable<long> UserBit5 { get; set; }

        /// <summary>
        /// Json.NET invokes this on an error. Setting Handled suppresses the exception, so the
        /// failing property stays as it was and the rest of the object still loads.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            // set Handled to true to stop the JsonSerializer throwing the exception

            errorContext.Handled = true;
        }
    }
}
