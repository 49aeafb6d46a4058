/*
 * Describes one reading header: ids, flag values, authorship and timestamps. Attributes set the
 * JSON names, so ReadingID travels as ID and StopObjectID as ObjectID. CreatedOn and ModifiedOn
 * are routed through JsonUTCDateConverter.
 */
using System;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class CustomReading
    {
        public long PK { get; set; }
        public string UUID { get; set; }
        public Nullable<long> CalculationTypeID { get; set; }
        public Nullable<long> DataInputMethodID { get; set; }
        public Nullable<long> AuthorityLevelID { get; set; }
        public Nullable<long> CommentsColorCode { get; set; }
        public Nullable<long> CreatedBy { get; set; }
        /// <summary>
        /// An explicit name pins the JSON key even if the property is renamed.
        /// </summary>
        [JsonPropertyAttribute("FinalizedBy")]
        public Nullable<long> FinalizedBy { get; set; }
        public Nullable<long> IsFinalized { get; set; }
        public Nullable<long> IsCompleted { get; set; }
        public Nullable<long> IsDeleted { get; set; }
        public Nullable<long> IsSyncedToServer { get; set; }
        public Nullable<long> ModifiedBy { get; set; }
        public long ObjectTypeID { get; set; }
        public long ReadingEntityID { get; set; }
        public long ReadingEntityViewID { get; set; }
        [JsonPropertyAttribute("ID")]
        public Nullable<long> ReadingID { get; set; }        
        public Nullable<long> ReadingNumber { get; set; }
        public long TicketNumber { get; set; }
        public Nullable<long> ShouldSync { get; set; }
        public Nullable<long> StopID { get; set; }
        [JsonPropertyAttribute("ObjectID")]
        public long StopObjectID { get; set; }
        /// <summary>
        /// Only these two timestamps use the converter; ReadingDate below is written with the
        /// default date handling.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public Nullable<System.DateTime> CreatedOn { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public Nullable<System.DateTime> ModifiedOn { get; set; }
        /// <summary>
        /// This member is not nullable, so a missing value becomes DateTime.MinValue; the time of
        /// day is kept apart as text in ReadingTime.
        /// </summary>
        public DateTime ReadingDate { get; set; }
        public string Comments { get; set; }
        public string ReadingTime { get; set; }
    }
}
