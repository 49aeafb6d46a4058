/*
 * Declares a server-side API for routes and stops. It lists routes for a team, gets details for a
 * list of route ids, and saves route and stop models through business-logic objects that the
 * caller passes in. Every result comes wrapped in OBTAROApiResult, and saves return data-entity
 * types.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;

namespace TordeLio.OBTARO.RestAPI.Interfaces
{
    public interface IServerInteractionAPI
    {
        void SetUserName(string uName);
        OBTAROApiResult<IEnumerable<DataEntities.Route>> GetAllRoutes(RequestContext reqCxt, long teamId);
        OBTAROApiResult<RouteDetails> GetRouteDetails(List<int> routes, long teamId = -1);
        OBTAROApiResult<DataEntities.Route> SaveRoute(Model.ModelExt.Route routeModel, IRouteManagementBL routeBL);
        OBTAROApiResult<DataEntities.Stop> SaveStop(Model.ModelExt.Stop stopModel, IStopManagementBL stopBL);
        OBTAROApiResult<IEnumerable<DataEntities.Stop>> SaveStops(List<Model.ModelExt.Stop> stopModel, IStopManagementBL stopBL);
    }
}
