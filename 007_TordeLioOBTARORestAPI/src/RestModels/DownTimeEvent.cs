/*
 * Downtime event record. It holds the reason, the trip and the equipment categories, start and end
 * dates with separate time strings, duration, state and deleted flags, and the well, stop and
 * route it applies to. All fields are nullable, and nothing here checks that they agree with each
 * other.
 */
using System;

namespace TordeLio.OBTARO.RestAPI.RestModels
{
    public  class DownTimeEvent:ReadingType
    {
        public Nullable<long> DownTimeReasonID { get; set; }
        public string DownTimeComments { get; set; }
        /// <summary>
        /// Duration is stored on its own. It is not worked out from the start and end values in
        /// this class.
        /// </summary>
        public Nullable<long> DownTimeDuration { get; set; }
        public Nullable<System.DateTime> DownTimeStartDate { get; set; }
        public Nullable<System.DateTime> DownTimeEndDate { get; set; }
        public Nullable<System.DateTime> ProductionDate { get; set; }
        /// <summary>
        /// Start and end times are strings kept apart from the date fields, and no format is
        /// enforced here.
        /// </summary>
        public string DownTimeStartTime { get; set; }
        public string DownTimeEndTime { get; set; }
        public Nullable<long> DownTimeEventCode { get; set; }
        public Nullable<long> DownTimeEventID { get; set; }
        public Nullable<long> DownTimeReasonEquipmentCategoryID { get; set; }
        public Nullable<long> DownTimeTripEquipmentCategoryID { get; set; }
        public Nullable<long> DownTimeTripID { get; set; }
        public Nullable<long> EventState { get; set; }
        public Nullable<long> IsEventDeleted { get; set; }
        public Nullable<long> ModifiedBy { get; set; }
        public Nullable<long> WellID { get; set; }
        public Nullable<long> StopID { get; set; }
        public Nullable<long> RouteID { get; set; }
        public string UUID { get; set; }
  }
}
