/*
 * Holds a run ticket recorded against a tank. It extends BaseTank with ticket identity,
 * transporter, purchaser and disposition, oil and water volumes before and after adjustment, gauge
 * and temperature readings, seal details and thirty-five user-defined slots. Value members are
 * nullable, so missing JSON fields stay null, and the OnError hook keeps one bad member from
 * failing the whole ticket.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class TankRunTicket : BaseTank
    {
        public long? RunTicketTypeID { get; set; }
        public string UUID { get; set; }

        /// <summary>
        /// Maps the JSON key ID onto TicketID in both directions, so a payload field named TicketID
        /// would not bind to this property.
        /// </summary>
        [JsonProperty("ID")]
        public long? TicketID { get; set; }
        public long? TransporterID { get; set; }
        public DateTime? TicketDate { get; set; }
        public DateTime? AccountingDate { get; set; }
        /// <summary>
        /// The oil and water flags are nullable longs rather than bools, so the JSON supplies
        /// numbers. Nothing in this class keeps the two flags exclusive.
        /// </summary>
        public long? IsWaterTicket { get; set; }
        public long? IsOilTicket { get; set; }
        public decimal? APIGravity { get; set; }
        public decimal? BaseSaltAndWater { get; set; }
        public decimal? BottomClose { get; set; }
        public decimal? BottomOpen { get; set; }
        public long? DispositionID { get; set; }
        public decimal? GrossOilVol { get; set; }
        public decimal? GrossWaterVol { get; set; }
        public decimal? NetOilVol { get; set; }
        public decimal? NetWaterVol { get; set; }
        public decimal? ObservedGravity { get; set; }
        public decimal? ObservedTemperature { get; set; }
        public long? PurchaserID { get; set; }
        public decimal? TemperatureClose { get; set; }
        public decimal? TemperatureOpen { get; set; }
        public string TicketNumber { get; set; }
        public decimal? TopClose { get; set; }
        public decimal? TopOpen { get; set; }
        /// <summary>
        /// The date and the time of day arrive separately: TicketDate is parsed as a DateTime,
        /// while TicketTime stays as raw text.
        /// </summary>
        public string TicketTime { get; set; }
        public string OnSealNumber { get; set; }
        public string OffSealNumber { get; set; }
        public long? ValvePosition { get; set; }
        public long? SealPosition { get; set; }
        public decimal? TopOpenVol { get; set; }
        public decimal? TopCloseVol { get; set; }
        public decimal? GrossAdjOilVol { get; set; }
        public decimal? ShrinkFactor { get; set; }
        public long? IsVolCorrected { get; set; }
        /// <summary>
        /// Holds disposition text alongside the numeric DispositionID; the model does not keep the
        /// two in step.
        /// </summary>
        public string Disposition { get; set; }
        /// <summary>
        /// User-defined block with five slots each of decimal, integer, string, picklist, date,
        /// lookup and bit values, thirty-five in all, with bits stored as nullable longs.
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

        /// <summary>
        /// Marks any member error as handled, so Json.NET continues and the failed property keeps
        /// its null default.
        /// </summary>
        [OnError]
        internal void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            errorContext.Handled = true;
        }
    }
}
