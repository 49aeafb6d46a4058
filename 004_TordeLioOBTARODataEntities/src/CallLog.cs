/*
 * Plain record tying an object, stop, route, entity, entity view and attribute to a reading date,
 * a ticket name and a count; every member except PK may be null.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class CallLog
    {
        public long PK { get; set; }
        public Nullable<long> ObjectID { get; set; }
        public Nullable<long> ObjectTypeID { get; set; }
        public Nullable<long> StopID { get; set; }
        public Nullable<long> RouteID { get; set; }
        public Nullable<long> EntityID { get; set; }
        public Nullable<long> EntityViewID { get; set; }
        public Nullable<long> AttributeID { get; set; }
        public Nullable<DateTime> ReadingDate { get; set; }
        public string TicketName { get; set; }
        public Nullable<long> TicketsCount{ get; set; }
    }
}
