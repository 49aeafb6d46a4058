/*
 * Declares the data-access contract for stop total values: batch creation, lookups by request
 * context, batch update, deletion by stop or by a route ID list, and per-route, per-date pressure
 * and well test tuples.
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    public interface IStopTotalValueDAL
    {
        /// <summary>
        /// isFromRestore defaults to false, so ordinary callers can leave it out.
        /// </summary>
        IEnumerable<StopTotalValue> CreateMany(IEnumerable<StopTotalValue> objs, bool isFromRestore = false);

        StopTotalValue GetStopTotalValue(RequestContext reqCxt);

        IEnumerable<StopTotalValue> GetStopTotals(RequestContext reqCxt);

        IEnumerable<StopTotalValue> Update(IEnumerable<StopTotalValue> objs);

        int Delete(long stopID);

        /// <summary>
        /// Route IDs arrive as one string, which the caller must build.
        /// </summary>
        void DeleteStoptotalByRouteIDs(string routeIDsList);

        IEnumerable<Tuple<long, long, double, double>> GetCasingTubingPressures(long routeID, DateTime forDate);

        /// <summary>
        /// Each result is a positional five-item tuple.
        /// </summary>
        IEnumerable<Tuple<long, long, double, double,double>> GetWellTestValues(long routeID, DateTime forDate);
    }
}
