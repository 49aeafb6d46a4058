/*
 * Describes one event on a stop object, linking it to route, stop, object and rule ids, with
 * score, duration, status, priority and dates.
 */
using System;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class StopObjectEvent
    {
        /// <summary>
        /// The constructor is empty, so every property starts null.
        /// </summary>
        public StopObjectEvent()
        {
        }

        public long? ID { get; set; }

        public long? EventID { get; set; }

        public long? EventRuleID { get; set; }

        public long? RouteID { get; set; }

        public long? StopID { get; set; }

        public long? StopObjectID { get; set; }

        public long? StopObjectTypeID { get; set; }

        public long? Score { get; set; }

        /// <summary>
        /// Duration is a nullable decimal and Score a nullable long, so a missing value is null,
        /// not zero.
        /// </summary>
        public decimal? Duration { get; set; }

        public string EventDescription { get; set; }

        public String Status { get; set; }

        public String Priority { get; set; }

        public DateTime? EventStartDate { get; set; }

        public DateTime? EventEndDate { get; set; }

        public DateTime? CreatedOn { get; set; }

        public DateTime? ModifiedOn { get; set; }
    }
}
