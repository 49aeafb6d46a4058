/*
 * Daily reading for a piece of equipment. It holds downtime and its reason, completion and sync
 * flags, fuel use, daily rate and a color code, plus five-per-kind user slots. A value that fails
 * to convert is skipped by OnError instead of failing the whole object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Runtime.Serialization;


namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public class EquipmentReading : ReadingType
    {
        /// <summary>
        /// DownTime is a nullable long. Its unit is not fixed here.
        /// </summary>
        public Nullable<long> DownTime { get; set; }
        public Nullable<long> DownTimeReasonID { get; set; }
        /// <summary>
        /// EquipmentID and Equipment are separate fields, and nothing here keeps them equal.
        /// </summary>
        public Nullable<long> EquipmentID { get; set; }
        public string UUID { get; set; }
        /// <summary>
        /// The reading's own key. It is separate from the UUID.
        /// </summary>
        public Nullable<long> EquipmentReadingID { get; set; }
        /// <summary>
        /// IsCompleted and ShouldSync are flags held as nullable long, so null stays distinct from
        /// 0.
        /// </summary>
        public Nullable<long> IsCompleted { get; set; }
        /// <summary>
        /// Decimal amounts are kept as sent. Nothing here derives one from another.
        /// </summary>
        public Nullable<decimal> FuelUse { get; set; }
        public Nullable<decimal> DailyRate { get; set; }
        public Nullable<long> Equipment { get; set; }
        public Nullable<long> EquipmentColorCode { get; set; }
        public Nullable<long> ShouldSync { get; set; }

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
        /// Bit slots are held as nullable long, not bool.
        /// </summary>
        public Nullable<long> UserBit1 { get; set; }
        public Nullable<long> UserBit2 { get; set; }
        public Nullable<long> UserBit3 { get; set; }
        public Nullable<long> UserBit4 { get; set; }
        public Nullable<long> UserBit5 { get; set; }

        /// <summary>
        /// Json.NET calls this on an error while handling this object. Handled set to true makes it
        /// skip the bad value, and that property is left at its prior value, null for a nullable.
        /// </summary>
        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            // set Handled to true to stop the JsonSerializer throwing the exception

            errorContext.Handled = true;
        }
    
    
    }
}
