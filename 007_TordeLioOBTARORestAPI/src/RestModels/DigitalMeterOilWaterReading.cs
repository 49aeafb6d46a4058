/*
 * Oil or water reading from a digital meter. It adds base pressure, base temperature, specific
 * gravity and volume to the meter base.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Runtime.Serialization;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class DigitalMeterOilWaterReading : BaseMeter
    {
        public Nullable<decimal> BasePressure { get; set; }
        public Nullable<decimal> BaseTemperature { get; set; }
        public Nullable<decimal>  SpecificGravity { get; set; }
        public Nullable<decimal> Volume { get; set; }

        public string UUID { get; set; }
        /// <summary>
        /// Json.NET calls this on a (de)serialization error. Marking the error handled skips the
        /// bad value and leaves that property as it was.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            // set Handled to true to stop the JsonSerializer throwing the exception

            errorContext.Handled = true;
        }
    }
}
