/*
 * Holds one notification message between users, tied optionally to a route, stop and stop object,
 * with a priority, alert type name, reply text and received, returned, created and modified dates.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using System;

    public class UserNotification
    {
        public long PK { get; set; }

        public long? MessageID { get; set; }

        public long? RouteID { get; set; }

        public long? StopID { get; set; }

        public long? StopObjectID { get; set; }

        public long? StopObjectTypeID { get; set; }

        public long? PriorityID { get; set; }

        /// <summary>
        /// IsSeen, IsDismissed and SentBit are nullable longs rather than bools, so null, zero and
        /// any other number are possible.
        /// </summary>
        public long? IsSeen { get; set; }

        public long? IsDismissed { get; set; }

        public string Message { get; set; }

        public string ReturnMessage { get; set; }

        public long? SentBit { get; set; }

        public long? XID { get; set; }

        public long? ToUser { get; set; }

        public long? FromUser { get; set; }

        public DateTime? ReadingDate { get; set; }

        public DateTime? ReceivedOn { get; set; }

        public DateTime? ReturnedOn { get; set; }

        public DateTime? CreatedOn { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string AlertTypeName { get; set; }
    }
}
