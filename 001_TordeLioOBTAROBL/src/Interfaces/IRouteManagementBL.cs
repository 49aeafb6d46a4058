using System.Collections.Generic;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Business-layer contract for routes and for clearing or pruning their data.
    /// </summary>
    public interface IRouteManagementBL
    {

        /// <summary>
        /// Creates a single route.
        /// </summary>
        OBTAROApiResult<Route> Create(Route obj);

        /// <summary>
        /// Bulk counterpart of Create.
        /// </summary>
        OBTAROApiResult<IEnumerable<Route>> CreateMany(IEnumerable<Route> objs);

        /// <summary>
        /// Returns one route selected by the request context.
        /// </summary>
        OBTAROApiResult<Route> GetRoute(RequestContext reqCxt);

        /// <summary>
        /// Returns every route matching the request context.
        /// </summary>
        OBTAROApiResult<IEnumerable<Route>> GetRoutes(RequestContext reqCxt);

        /// <summary>
        /// Bulk update; the single-object overload below is for updating one route.
        /// </summary>
        OBTAROApiResult<IEnumerable<Route>> Update(IEnumerable<Route> objs);

        /// <summary>
        /// Update a Route
        /// This method should be called only for updating a single object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        OBTAROApiResult<Route> Update(Route obj);

        /// <summary>
        /// Partial bulk update, kept apart from the full Update.
        /// </summary>
        OBTAROApiResult<IEnumerable<Route>> UpdatePartial(IEnumerable<Route> objs);

        /// <summary>
        /// Deletes by an int id, while the other route methods take long route ids.
        /// </summary>
        OBTAROApiResult<int> Delete(int obj);

        /// <summary>
        /// Bulk route deletion
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs);

        /// <summary>
        /// Delete all the route readings i.e., the readings of a route and its child stops and tanks, etc.,
        /// </summary>
        /// <param name="routeID"></param>
        /// <returns></returns>
        OBTAROApiResult<bool> DeleteReadingsForRoute(long routeID);

        /// <summary>
        /// Delete all the route's meta data
        /// </summary>
        /// <param name="routeID"></param>
        /// <returns></returns>
        OBTAROApiResult<bool> DeleteRouteMeta(long routeID);

        /// <summary>
        /// Sets the counts for the sub readings of one route.
        /// </summary>
        OBTAROApiResult<bool> SetCountsForSubReadings(long routeID);

        /// <summary>
        /// Below SP is to set the parent readingtype in the AttributeInfo table
        /// </summary>
        /// <returns></returns>
        OBTAROApiResult<bool> SetParentRdngTypeInAttrInfo();

        /// <summary>
        /// To Delete old rotue's data and prune the SQLite DB
        /// </summary>
        /// <param name="routeIDs">list of route IDs</param>
        /// <returns></returns>
        OBTAROApiResult<bool> PruneSQLiteForOlderRoutes(IEnumerable<long> routeIDs);
    }
}
