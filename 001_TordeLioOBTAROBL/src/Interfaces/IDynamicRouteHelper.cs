/*
 * Declares one call that fetches dynamic route details, plus calls that push route, stop,
 * stop-object and event models through the matching management interface. The caller supplies that
 * interface as an argument.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Model.ModelExt;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IDynamicRouteHelper
    {
        OBTAROApiResult<RouteDetails> GetDynamicRouteDetails(DynamicRouteRequest request);
        /// <summary>
        /// The unqualified Route comes from the imported namespaces, not DataEntities, because
        /// DataEntities is not imported. The return type names DataEntities.Route in full, so the
        /// input and output are different types.
        /// </summary>
        OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.Route>> UpdateRoutes(List<Route> routeModels, IRouteManagementBL routeBL);
        OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.Stop>> UpdateStops(List<Stop> stopModels, IStopManagementBL stopBL);
        OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.StopObject>> UpdateStopObjects(List<StopObject> stopObjectModels, IStopObjectManagementBL stopObjectBL);
        /// <summary>
        /// Unlike the three Update calls, this one creates events, but it takes its manager the
        /// same way.
        /// </summary>
        OBTAROApiResult<IEnumerable<TordeLio.OBTARO.DataEntities.StopObjectEvent>> CreateStopObjectEvents(List<StopObjectEvent> stopObjectEventModels, IStopObjectEventManagementBL stopObjectEventBL);
    }
}
