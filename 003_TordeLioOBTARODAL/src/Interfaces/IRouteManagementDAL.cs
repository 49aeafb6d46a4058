/*
 * Declares the Route data-access contract: single and bulk creation, RequestContext reads, full
 * and partial updates, and deletion by ID. It also declares route-scoped removal of readings and
 * metadata, a count setter and an attribute-info setter.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IRouteManagementDAL
    {

      IEnumerable<Route> CreateMany(IEnumerable<Route> objs);

      Route Create(Route objs);

      Route GetRoute(RequestContext reqCxt);

      IEnumerable<Route> GetRoutes(RequestContext reqCxt);

      /// <summary>
      /// Update is overloaded for a sequence or a single Route; each form returns what it was given
      /// in type.
      /// </summary>
      IEnumerable<Route> Update(IEnumerable<Route> objs);

      /// <summary>
      /// Separate from Update; it also takes and returns a sequence of Route.
      /// </summary>
      IEnumerable<Route> UpdatePartial(IEnumerable<Route> objs);

      Route Update(Route objs);

      int Delete(IEnumerable<int> lIDs);
      /// <summary>
      /// Single-route deletes take a long route ID and return an int.
      /// </summary>
      int DeleteRouteReadings(long routeID);
      /// <summary>
      /// Several routes are passed as one String, the same type as string.
      /// </summary>
      int DeleteMultipleRouteReadings(String routeIDsCSV);
      int DeleteRouteMeta(long routeID);
      /// <summary>
      /// Void methods; SetParentRdngTypeInAttrInfo takes no arguments.
      /// </summary>
      void SetCountsForSubReadings(long routeID);
      void SetParentRdngTypeInAttrInfo();
   }

}
