using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL
{
    /// <summary>
    /// Turns the RequestContext values that every reading GetMany shares into plain filter
    /// values. A null result means "don't filter", as in the other RequestContext queries.
    /// </summary>
    internal static class ReadingFilters
    {
        /// <summary>
        /// Sync and Count ask for the rows ready to upload (ShouldSync 1), NoSync for the rows
        /// held back as not ready (ShouldSync 0). Any other mode does not filter on ShouldSync.
        /// </summary>
        public static long? ShouldSync(RequestContext rctx)
        {
            if (rctx.Mode == StringConsts.SyncData || rctx.Mode == StringConsts.ShouldSyncCount)
            {
                return 1;
            }
            if (rctx.Mode == StringConsts.NotReadyForSync)
            {
                return 0;
            }
            return null;
        }

        /// <summary>
        /// Whole days, both ends included: FromDate gives its midnight, ToDate the midnight after
        /// it (compared with "less than"). In ForDate mode a ForDate text that parses as a date
        /// gives that single day.
        /// </summary>
        public static void DateRange(RequestContext rctx, out DateTime? fromDate, out DateTime? toDate)
        {
            fromDate = rctx.FromDate.HasValue ? rctx.FromDate.Value.Date : (DateTime?)null;
            toDate = rctx.ToDate.HasValue ? rctx.ToDate.Value.Date.AddDays(1) : (DateTime?)null;
            DateTime forDate;
            if (rctx.Mode == StringConsts.ForDateMode && DateTime.TryParse(rctx.ForDate, out forDate))
            {
                fromDate = forDate.Date;
                toDate = forDate.Date.AddDays(1);
            }
        }

        /// <summary>
        /// Comma-separated ids for the "IN ({n})" slots of the StringConsts queries; null ids
        /// are left out. An empty string means there is nothing to look up.
        /// </summary>
        public static string IdList<T>(IEnumerable<T> ids)
        {
            return ids == null ? string.Empty : string.Join(",", ids.Where(x => x != null));
        }
    }
}
