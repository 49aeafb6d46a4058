/*
 * Holds an operating reading for a well. It extends BaseWell with pressures, choke settings,
 * downtime details, pump and motor values, chemical injection and gas concentrations. Nullable
 * members leave missing JSON fields null, and OnError absorbs bad values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class WellReading : BaseWell
    {
        public decimal? CasingPressure { get; set; }
        public decimal? ChokeSize { get; set; }
        /// <summary>
        /// Downtime is a nullable long paired with reason, sub-reason and comment fields. The model
        /// does no check that links them.
        /// </summary>
        public long? Downtime { get; set; }
        public long? ProducingMethodID { get; set; }
        public long? DeliveryConfigurationID { get; set; }
        public long? DowntimeReasonID { get; set; }
        public long? DowntimeSubReasonID { get; set; }
        public String DowntimeComments { get; set; }
        public long? TimeFlowed { get; set; }
        public decimal? TubingPressure { get; set; }
        public decimal? TubingPressure2 { get; set; }
        public decimal? CasingPressure2 { get; set; }
        public decimal? WellInjectionPressure { get; set; }
        public decimal? PumpIntakePressure { get; set; }
        public decimal? MotorTemp { get; set; }
        public decimal? MotorSpeed { get; set; }
        public decimal? ChemicalInjectionPoint { get; set; }
        public decimal? ChemicalInjectionRate { get; set; }
        public decimal? ChokeSet { get; set; }
        public decimal? CO2Concentration { get; set; }
        public decimal? FlowlinePressure { get; set; }
        public decimal? H2SConcentration { get; set; }
        public string Remarks { get; set; }
        public decimal? SecondaryChoke { get; set; }
        public string WellStatus { get; set; }
        public decimal? CasingPressure3 { get; set; }
        public decimal? StrokesPerMin { get; set; }
        public string UUID { get; set; }
        /// <summary>
        /// Setting Handled stops Json.NET from throwing on a malformed member. That property stays
        /// null and the rest of the reading still loads.
        /// </summary>
        [OnError]
        internal void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }
    }
}
