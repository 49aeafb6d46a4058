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
        /// Without a mode, the readings of a list of objects (StopObjectIDs) or of one object
        /// (StopObjectID, no dates) come through the shared StringConsts core reading queries,
        /// which leave out deleted rows and rows without a reading number. Null when the
        /// RequestContext asks for neither.
        /// </summary>
        public static List<T> CoreReadings<T>(RequestContext rctx, string table, string objectType, string idColumn) where T : class, new()
        {
            if (rctx.Mode == null && rctx.StopObjectIDs != null)
            {
                string ids = IdList(rctx.StopObjectIDs);
                return ids.Length == 0 ? new List<T>() : DataUtils.GetData<T>(string.Format(StringConsts.CoreReadingMultipleObjectsQuery, table, objectType, idColumn, ids));
            }
            if (rctx.Mode == null && rctx.StopObjectID != null && rctx.FromDate == null && rctx.ToDate == null)
            {
                return DataUtils.GetData<object, T>(string.Format(StringConsts.CoreReadingQuery, table, objectType, idColumn), new { rctx.StopObjectID });
            }
            return null;
        }

        /// <summary>
        /// The custom values of given readings (ReadingIDs, or StopReadingIDs as the CustType and
        /// StopTotal modes pass them) come through the shared StringConsts child query. Null when
        /// the RequestContext names no readings.
        /// </summary>
        public static List<T> ChildValues<T>(RequestContext rctx, string table) where T : class, new()
        {
            if (rctx.ReadingIDs == null && rctx.StopReadingIDs == null)
            {
                return null;
            }
            string ids = rctx.ReadingIDs != null ? IdList(rctx.ReadingIDs) : IdList(rctx.StopReadingIDs);
            return ids.Length == 0 ? new List<T>() : DataUtils.GetData<T>(string.Format(StringConsts.CustomReadingChildMultipleReadingsQuery, table, ids));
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
