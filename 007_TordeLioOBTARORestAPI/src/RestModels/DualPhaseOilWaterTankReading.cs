/*
 * Dual-phase oil and water tank reading. It records oil and water volumes from gauge, run ticket,
 * transfer ticket and adjustment, along with top and bottom open and close levels, gravity,
 * temperature, sediment and water, and derived totals. It does not derive from BaseTank, so it has
 * its own ID, UUID and tank key. Its user slots differ from the other readings: fifteen decimal
 * slots and no bit slots. An error while reading or writing any field is swallowed by OnError.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Runtime.Serialization;



namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class DualPhaseOilWaterTankReading : ReadingType
    {
        /// <summary>
        /// Row key and UUID are both optional, so a reading can be identified by either one.
        /// </summary>
        public Nullable<long> ID { get; set; }
        public string UUID { get; set; }
        public Nullable<long> DualPhaseTankID { get; set; }
        /// <summary>
        /// The oil and water volume families run in parallel: gauge, run ticket, transfer ticket
        /// and adjustment.
        /// </summary>
        public Nullable<decimal> OilGaugeVolume { get; set; }
        public Nullable<decimal> OilRunTicketVolume { get; set; }
        public Nullable<decimal> OilTransferTicketVolume { get; set; }
        public Nullable<decimal> OilAdjustmentVolume { get; set; }
        public Nullable<decimal> BottomClose { get; set; }
        public Nullable<decimal> BottomOpen { get; set; }
        public Nullable<decimal> OilProduction { get; set; }
        public Nullable<decimal> TopClose { get; set; }
        public Nullable<decimal> TopOpen { get; set; }
        public Nullable<decimal> WaterDraw { get; set; }
        public Nullable<decimal> WaterGaugeVolume { get; set; }
        public Nullable<decimal> WaterRunTicketVolume { get; set; }
        public Nullable<decimal> WaterTransferTicketVolume { get; set; }
        /// <summary>
        /// The JSON key must match this spelling, apart from case, or the value stays null.
        /// </summary>
        public Nullable<decimal> WaterlAdjustmentVolume { get; set; }
        public Nullable<decimal> GravityTemperature { get; set; }
        public Nullable<decimal> ObservedGravity { get; set; }
        public Nullable<decimal> SandWPct { get; set; }
        public Nullable<decimal> TemperatureOfLiquid { get; set; }
        /// <summary>
        /// TotalLiquid, CorrectedGravity, NetOilVolume and ConversionFactor are carried as
        /// supplied. Nothing here computes them from the other fields.
        /// </summary>
        public Nullable<decimal> TotalLiquid { get;set;}
        /// <summary>
        /// Free-form text. Its format is not parsed here.
        /// </summary>
        public string EditHistory { get; set; }
        public Nullable<decimal> CorrectedGravity { get; set; }
        public Nullable<decimal> NetOilVolume { get; set; }
        public Nullable<decimal> ConversionFactor { get;set;} 

        /// <summary>
        /// Fifteen decimal slots here, against five on the other readings.
        /// </summary>
        public Nullable<decimal> UserDecimal1 { get; set; }
        public Nullable<decimal> UserDecimal2 { get; set; }
        public Nullable<decimal> UserDecimal3 { get; set; }
        public Nullable<decimal> UserDecimal4 { get; set; }
        public Nullable<decimal> UserDecimal5 { get; set; }
        public Nullable<decimal> UserDecimal6 { get; set; }
        public Nullable<decimal> UserDecimal7 { get; set; }
        public Nullable<decimal> UserDecimal8 { get; set; }
        public Nullable<decimal> UserDecimal9 { get; set; }
        public Nullable<decimal> UserDecimal10 { get; set; }
        public Nullable<decimal> UserDecimal11 { get; set; }
        public Nullable<decimal> UserDecimal12 { get; set; }
        public Nullable<decimal> UserDecimal13 { get; set; }
        public Nullable<decimal> UserDecimal14 { get; set; }
        public Nullable<decimal> UserDecimal15 { get; set; }
        /// <summary>
        /// The integer, string, picklist and date slots follow at five each, as elsewhere.
        /// </summary>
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
        /// <summary>
        /// There are no UserBit slots on this reading, so any bit keys in the JSON are ignored.
        /// </summary>
        public Nullable<System.DateTime> UserDate5 { get; set; }

        /// <summary>
        /// Json.NET invokes this on an error. Setting Handled stops the exception, and the failing
        /// property keeps its prior value.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            // set Handled to true to stop the JsonSerializer throwing the exception

            errorContext.Handled = true;
        }
    
    
    }
}
