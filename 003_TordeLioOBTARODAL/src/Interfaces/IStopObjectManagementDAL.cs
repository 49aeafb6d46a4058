/*
 * Declares the data-access contract for stop objects: creation, lookups by request context, object
 * ID or object type, batch full and partial updates, deletion by integer IDs, and route lookups
 * from a stop object.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IStopObjectManagementDAL
    {

        IEnumerable<StopObject> CreateMany(IEnumerable<StopObject> objs);

        StopObject Create(StopObject obj);

        StopObject GetStopObject(RequestContext reqCxt);

        IEnumerable<StopObject> GetStopObjects(RequestContext reqCxt);

        IEnumerable<StopObject> GetManyByObjectID(RequestContext reqCxt);

        /// <summary>
        /// Maps a stop object ID to its route ID, both as long.
        /// </summary>
        long GetRouteID(long stopObjId);

        IEnumerable<StopObject> Update(IEnumerable<StopObject> objs);

        IEnumerable<StopObject> UpdatePartial(IEnumerable<StopObject> objs);

        int Delete(IEnumerable<int> lIDs);

        /// <summary>
        /// Packs three strings into one positional tuple, so callers must rely on item order.
        /// </summary>
        System.Tuple<string, string, string> GetRouteStopObjInfo(long objectId, string objType);

        IEnumerable<StopObject> GetStopObjectsByObjectTypeID(RequestContext requestContext);

    }
}
