/*
 * Holds a well test result, extending BaseWell with measured duration, gas, oil and water
 * production totals and daily rates, ratios, water cut, choke and pressures.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class WellTestReading : BaseWell
    {
        public long? StopObjectID { get; set; }
        public long? IsValid { get; set; }
        /// <summary>
        /// Measurements here are double? while the other reading models use decimal?, so these
        /// values follow binary floating-point rounding.
        /// </summary>
        public double? GasProduction { get; set; }
        public double? GasProductionPerDay { get; set; }
        public double? GasFluidRatio { get; set; }
        public double? GasOilRatio { get; set; }
        public long? MeasuredDuration { get; set; }
        public double? OilProduction { get; set; }
        public double? OilProductionPerDay { get; set; }
        public double? WaterProduction { get; set; }
        public double? WaterProductionPerDay { get; set; }
        public double? WaterCut { get; set; }
        public double? Choke { get; set; }
        public double? CasingPressure { get; set; }
        public double? TubingPressure { get; set; }
        public string UUID { get; set; }
        /// <summary>
        /// Handles member errors in place, so a bad value leaves that field null.
        /// </summary>
        [OnError]
        internal void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }
    }
}
