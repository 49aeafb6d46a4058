/*
 * Gas reading from a digital meter. It adds gravity, base conditions, BTU factor, time flowed and
 * volumes to the meter base.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Runtime.Serialization;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class DigitalMeterGASReading : BaseMeter
    {
        public Nullable<decimal> APIGravity { get; set; }
        public Nullable<decimal> BasePressure { get; set; }
        public Nullable<decimal> BaseTemperature { get; set; }
        public Nullable<decimal> BTUFactor { get; set; }
        /// <summary>
        /// SpecificGravity is a nullable long here but a decimal on the oil and water reading.
        /// </summary>
        public Nullable<long> SpecificGravity { get; set; }
        public Nullable<long> TimeFlowed { get; set; }
        public Nullable<decimal> Volume { get; set; }
        public Nullable<long> VolumeBTU { get; set; }
        public string UUID { get; set; }

        /// <summary>
        /// Json.NET calls this on any error while reading or writing this object. Setting Handled
        /// lets it carry on, so a bad value is skipped and that property keeps its prior value,
        /// null for a nullable.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            // set Handled to true to stop the JsonSerializer throwing the exception

            errorContext.Handled = true;
        }
    }
}
