/*
 * Holds a reading for an oil-only tank, adding to BaseTank its production, gauge, run-ticket,
 * transfer and adjustment volumes plus top gauge levels. All members are nullable, so absent JSON
 * fields stay null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class SinglePhaseOilTankReading : BaseTank
    {
        public long? ShouldSync { get; set; }
        public long? ShouldValidate { get; set; }
        public decimal? OilProduction { get; set; }
        public decimal? OilGaugeVolume { get; set; }
        public decimal? OilRunTicketVolume { get; set; }
        public decimal? OilTransferTicketVolume { get; set; }
        public decimal? OilAdjustmentVolume { get; set; }
        public decimal? TopClose { get; set; }
        public decimal? TopOpen { get; set; }
        public string UUID { get; set; }

        /// <summary>
        /// Swallows member conversion errors, so one bad value leaves its property null instead of
        /// failing the reading.
        /// </summary>
        [OnError]
        internal void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }
    }
}
