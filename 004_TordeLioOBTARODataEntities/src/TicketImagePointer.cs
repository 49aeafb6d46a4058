/*
 * Plain record tying one ticket image URL to its route, stop and stop object, keeping both an id
 * and a name for the stop object type and the ticket type. ShouldSync is a nullable long flag, and
 * creation and modification are tracked by user id and date.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using System;

    public class TicketImagePointer
    {
        public long PK { get; set; }

        public long? RouteID { get; set; }

        public long? StopID { get; set; }

        public long? StopObjectID { get; set; }

        public long? StopObjectTypeID { get; set; }

        public string StopObjectType { get; set; }

        public long? TicketID { get; set; }

        public string TicketNumber { get; set; }

        public long? TicketTypeID { get; set; }

        public string TicketType { get; set; }

        public DateTime? TicketDate { get; set; }

        public string ImageURL { get; set; }

        public long? ShouldSync { get; set; }

        public long? CreatedBy { get; set; }

        public long? ModifiedBy { get; set; }

        public DateTime? CreatedOn { get; set; }

        public DateTime? ModifiedOn { get; set; }
    }
}
