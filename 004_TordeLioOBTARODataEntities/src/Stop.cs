/*
 * Plain record for one stop on a route: its position, name, priority, ordering numbers and
 * distance and duration totals. It holds a RouteID of the same type as Route.RouteID. Nothing in
 * this class keeps the several sequence fields consistent with one another.
 */
using System;

namespace TordeLio.OBTARO.DataEntities
{
    public class Stop
    {
        public long PK { get; set; }
        public Int64? StopID { get; set; }
        public Int64? ModifiedStatus { get; set; }
        public Int64? IsCompleted { get; set; }
        public Int64? EventsCount { get; set; }
        public Int64? NoOfObjects { get; set; }
        public Int64? RouteID { get; set; }
        /// <summary>
        /// RouteSequence, DynRouteSequence and UserSequence are independent nullable numbers, and
        /// any of them may be null.
        /// </summary>
        public Int64? RouteSequence { get; set; }
        public Int64? DynRouteSequence { get; set; }
        public Int64? UserSequence { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public string StopName { get; set; }
        public string Priority { get; set; }
        public decimal? StopDistance { get; set; }
        public decimal? TotalDuration { get; set; }
        public Int64? TotalScore { get; set; }
    }
}
