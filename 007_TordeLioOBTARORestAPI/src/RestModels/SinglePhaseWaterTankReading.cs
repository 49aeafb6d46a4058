/*
 * Water-only counterpart of the oil tank reading: BaseTank plus bottom gauge levels, water draw
 * and water volumes, all nullable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class SinglePhaseWaterTankReading : BaseTank
    {

        public decimal? BottomClose { get; set; }
        public decimal? BottomOpen { get; set; }
        public decimal? WaterDraw { get; set; }
        public decimal? WaterRunTicketVolume { get; set; }
        public decimal? WaterTransferTicketVolume { get; set; }
        /// <summary>
        /// JSON binds this property by its name as spelled, WaterlAdjustmentVolume, so payload keys
        /// must use that spelling.
        /// </summary>
        public decimal? WaterlAdjustmentVolume { get; set; }
        public decimal? WaterGaugeVolume { get; set; }
        public string UUID { get; set; }
        [OnError]
        internal void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }
    }
}
