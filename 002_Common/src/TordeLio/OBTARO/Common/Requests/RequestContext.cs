/*
 * Carries the filters of one query: ReadingFilters turns Mode, the dates and the id lists into
 * query values, and TicketsCountDAL.GetMany matches the route, stop, object, object type and
 * attribute ids against CallLog rows.
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.Common.Requests
{
    /// <summary>
    /// Filter and mode of a BL/DAL/REST request. A null filter means "don't filter"; Mode
    /// ("ForDate", "NoSync", "Sync", "Count", "StopTotal", ...) and RequestLevel ("All", "Route",
    /// "Stop", "Sync") pick the query.
    /// </summary>
    public class RequestContext
    {
        public long? RouteID { get; set; }

        public long[] RouteIDs { get; set; }

        public string RouteIDsString { get; set; }

        public long? StopID { get; set; }

        /// <summary>
        /// TicketsCountDAL matches this against CallLog.ObjectID; ReadingFilters.CoreReadings uses
        /// it only when Mode, StopObjectIDs, FromDate and ToDate are all null.
        /// </summary>
        public long? StopObjectID { get; set; }

        /// <summary>
        /// ReadingFilters.IdList drops null entries; if none remain, CoreReadings returns an empty
        /// list without querying.
        /// </summary>
        public List<long?> StopObjectIDs { get; set; }

        public long? StopObjectTypeID { get; set; }

        public long? StopObjectSubTypeID { get; set; }

        public long? StopObjectEventID { get; set; }

        /// <summary>
        /// ReadingFilters.ChildValues reads these only when ReadingIDs is null.
        /// </summary>
        public HashSet<long> StopReadingIDs { get; set; }

        public Dictionary<long, List<long>> stpsByRoutes { get; set; }

        public long? ReadingTypeID { get; set; }

        public List<long?> ReadingTypeIDs { get; set; }

        public long? ReadingViewID { get; set; }

        public string ReadingTypeEntityName { get; set; }

        public List<long?> ReadingIDs { get; set; }

        public long? EntityID { get; set; }

        public bool IsCustom { get; set; }

        public string ObjectType { get; set; }

        public string Mode { get; set; }

        public string RequestLevel { get; set; }

        public DateTime? FromDate { get; set; }

        /// <summary>
        /// ReadingFilters.DateRange turns this into an exclusive bound at the next midnight, so
        /// ToDate 5 March takes rows before 6 March 00:00.
        /// </summary>
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// In ForDate mode, text that DateTime.TryParse accepts replaces both FromDate and ToDate
        /// with that one day.
        /// </summary>
        public string ForDate { get; set; }

        public int NumDays { get; set; }

        public long? AttributeID { get; set; }

        public long? ExceptionID { get; set; }

        public long? IsFixed { get; set; }

        public long? EquipmentID { get; set; }

        public long? MeterID { get; set; }

        public long? TankID { get; set; }

        public long? TankStrappingID { get; set; }

        public long? TicketID { get; set; }

        public long? TicketTypeID { get; set; }

        public string TicketNumber { get; set; }

        public string TicketType { get; set; }

        public long? UserID { get; set; }

        public string sssid { get; set; }

        public string stat { get; set; }
    }
}
