/*
 * Plain record of a route's identity, counts, sync dates and completion status. It overrides
 * Equals so that two instances count as equal when five identifying fields match, whatever their
 * dates, counters or flags hold. GetHashCode is not overridden alongside it.
 */
using System;
namespace TordeLio.OBTARO.DataEntities
{
    public class Route
    {
        public long PK { get; set; }
        public Int64? CustomEntityReadingID { get; set; }
        public Int64? FieldID { get; set; }
        public Int64? TeamID { get; set; }
        public Int64? IsActive { get; set; }
        public Int64? IsReadingDataDownloaded { get; set; }
        public Int64? IsSelected { get; set; }
        public Int64? EventsCount { get; set; }
        public Int64? LastReaderID { get; set; }
        public Int64? IsStopSequenceChanged { get; set; }
        public Int64? NoOfStops { get; set; }
        public Int64? PendingWellTest { get; set; }
        public Int64? ReadingDisplayCount { get; set; }
        public string RouteCategory { get; set; }
        public Int64? RouteID { get; set; }
        public double? CompletionStatus { get; set; }
        public DateTime? FirstReadingDate { get; set; }
        public DateTime? LastRestoreDate { get; set; }
        public DateTime? LastSyncDate { get; set; }
        public DateTime? LastModifiedOn { get; set; }
        public DateTime? LatestReadingDisplayDate { get; set; }
        public string BuildVersion { get; set; }
        public string RouteName { get; set; }

        /// <summary>
        /// Compares only NoOfStops, PendingWellTest, RouteID, RouteCategory and RouteName. For
        /// example, two routes with RouteID 7, NoOfStops 12, null PendingWellTest and the same
        /// names are equal even if their sync dates differ, but RouteID 7 against a null RouteID is
        /// not.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null argument fails the is test, so it returns false here without a null
            // dereference below; instances of derived types pass.
            if (!(obj is Route))
            {
                return false;
            }
            var otherRoute = obj as Route;

            //First check for nullability
            if (((otherRoute.NoOfStops != null && this.NoOfStops != null) && otherRoute.NoOfStops.Value == this.NoOfStops.Value)
                || (otherRoute.NoOfStops == null && this.NoOfStops == null))
            {
                // For each nullable number, two nulls match, two equal values match, and a null
                // against any value fails.
                if (((otherRoute.PendingWellTest != null && this.PendingWellTest != null) && otherRoute.PendingWellTest.Value == this.PendingWellTest.Value)
                    || (otherRoute.PendingWellTest == null && this.PendingWellTest == null))
                {
                    if (((otherRoute.RouteID != null && this.RouteID != null) && otherRoute.RouteID.Value == this.RouteID.Value)
                        || (otherRoute.RouteID == null && this.RouteID == null))
                    {
                        // String == is ordinal and case-sensitive, and two null names count as
                        // equal.
                        if ((otherRoute.RouteCategory == this.RouteCategory)
                            && (otherRoute.RouteName == this.RouteName))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
