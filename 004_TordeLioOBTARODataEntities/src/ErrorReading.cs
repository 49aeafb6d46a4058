/*
 * Holds one reading exception as plain properties. Nullable IDs locate it by route, stop, stop
 * object, reading type, view, reading, attribute, exception and object type, with names stored
 * alongside several of them. It also carries the reading date and an IsFixed value. Besides PK,
 * ReadingDate is the only non-nullable field, so it is DateTime.MinValue until set.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class ErrorReading
    {
        public long PK { get; set; }
        public System.Nullable<long> RouteID { get; set; }
        public System.Nullable<long> StopID { get; set; }
        public System.Nullable<long> StopObjectID { get; set; }
        public System.Nullable<long> ReadingTypeID { get; set; }
        public System.Nullable<long> ReadingViewID { get; set; }
        public System.Nullable<long> ReadingID { get; set; }
        public System.Nullable<long> AttributeID { get; set; }
        public System.Nullable<long> ExceptionID { get; set; }
        public System.Nullable<long> ObjectTypeID { get; set; }
        public string RouteName { get; set; }
        public System.DateTime ReadingDate { get; set; }
        public string StopName { get; set; }
        public string StopObjectName { get; set; }
        public string ReadingTypeName { get; set; }
        public string AttributeName { get; set; }
        public string ExceptionName { get; set; }
        public System.Nullable<long> IsFixed { get; set; }
    }
}
