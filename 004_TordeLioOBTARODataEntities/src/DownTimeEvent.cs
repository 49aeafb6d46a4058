/*
 * Records one downtime event: reason, trip and equipment category ids, a start and an end each
 * held as a nullable date plus a separate time string, a duration and audit fields.
 */
using System;
using Newtonsoft.Json;

namespace TordeLio.OBTARO.DataEntities
{
    public class DownTimeEvent
    {
        public long PK { get; set; }
        public Nullable<long> CreatedBy { get; set; }
        public Nullable<long> DownTimeReasonID { get; set; }
        public string DownTimeComments { get; set; }
        /// <summary>
        /// The duration is stored on its own; nothing here derives it from the start and end values
        /// or checks that they agree.
        /// </summary>
        public Nullable<long> DownTimeDuration { get; set; }
        public Nullable<DateTime> DownTimeStartDate { get; set; }
        public Nullable<long> AuthorityLevelID { get; set; }
        public Nullable<DateTime> DownTimeEndDate { get; set; }
        public string DownTimeStartTime { get; set; }
        public string DownTimeEndTime { get; set; }
        public Nullable<long> DownTimeEventCode { get; set; }
        public Nullable<long> DownTimeEventID { get; set; }
        public Nullable<long> DownTimeReasonEquipmentCategoryID { get; set; }
        public Nullable<long> DownTimeTripEquipmentCategoryID { get; set; }
        public Nullable<long> DownTimeTripID { get; set; }
        public Nullable<long> EventState { get; set; }
        /// <summary>
        /// This deleted flag is a nullable bool, while the other flags in these records are
        /// nullable longs.
        /// </summary>
        public Nullable<bool> IsEventDeleted { get; set; }
        public Nullable<long> ModifiedBy { get; set; }
        public Nullable<long> ShouldSync { get; set; }
        public Nullable<long> WellID { get; set; }
        public Nullable<long> StopID { get; set; }
        public Nullable<long> RouteID { get; set; }
        /// <summary>
        /// Only CreatedOn and ModifiedOn use JsonUTCDateConverter; ProductionDate and the start and
        /// end dates use the default date handling.
        /// </summary>
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public Nullable<System.DateTime> CreatedOn { get; set; }
        [JsonConverter(typeof(JsonUTCDateConverter))]
        public Nullable<System.DateTime> ModifiedOn { get; set; }
        public Nullable<System.DateTime> ProductionDate { get; set; }
    }
}
