using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Business-layer contract for stop total values.
    /// </summary>
    public interface IStopTotalValueBL
    {
        /// <summary>
        /// Takes only the restore flag; there is no sync flag here.
        /// </summary>
        OBTAROApiResult<IEnumerable<StopTotalValue>> CreateMany(IEnumerable<StopTotalValue> objs, bool isFromRestore = false);
        /// <summary>
        /// Returns one stop total for the request context.
        /// </summary>
        OBTAROApiResult<StopTotalValue> GetStopTotalValue(RequestContext reqCxt);
        /// <summary>
        /// Returns every stop total matching the request context.
        /// </summary>
        OBTAROApiResult<IEnumerable<StopTotalValue>> GetStopTotals(RequestContext reqCxt);
        OBTAROApiResult<IEnumerable<StopTotalValue>> Update(IEnumerable<StopTotalValue> objs);
        /// <summary>
        /// Deletes the stop totals for a given stop.
        /// </summary>
        /// <param name="stopID">The stop identifier.</param>
        /// <returns>On success, the number of rows deleted. On failure, an error</returns>
        OBTAROApiResult<int> DeleteStopTotalsForStop(long stopID);

        /// <summary>
        /// Deletes the stop total values for a list of routes.
        /// </summary>
        /// <param name="routeIds">The route ids.</param>
        void DeleteStoptotalByRouteIDs(string routeIds);

        /// <summary>
        /// Gets the casing tubing pressures for a given route on a specific date.
        /// </summary>
        /// <param name="routeID">The route identifier.</param>
        /// <param name="forDate">For date.</param>
        /// <returns></returns>
        OBTAROApiResult<IEnumerable<Tuple<long, long, double, double>>> GetCasingTubingPressures(long routeID, DateTime forDate);
        /// <summary>
        /// Gets the well test values for a given route on a specific date
        /// </summary>
        /// <param name="routeID">The route identifier.</param>
        /// <param name="forDate">For date.</param>
        /// <returns></returns>
        OBTAROApiResult<IEnumerable<Tuple<long, long, double, double, double>>> GetWellTestValues(long routeID, DateTime forDate);

        /// <summary>
        /// Only the start and end dates are required. Reading types, attributes and stop total
        /// attributes may be passed in; when null, the implementation works without them. stopID
        /// defaults to -1, and datesNeeded defaults to null.
        /// </summary>
        OBTAROApiResult<List<StopTotalValue>> ComputeStopTotals(DateTime startDate, DateTime endDate, List<ReadingType> allRdngTypes = null, List<AttributeInfo> allAttrs = null, List<StopTotalAttributeInfo> stpTotAttrs = null, bool isForInfreqRdngScreen = false, List<DateTime> datesNeeded = null, long stopID = -1);
    }
}
