/*
 * Business operations on stop objects: single and bulk creation, several RequestContext-driven
 * lookups, full and partial bulk update, and deletion by integer ID, singly or in bulk. Each
 * lookup takes only a RequestContext, so the method chosen, not the argument type, decides which
 * filter applies.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IStopObjectManagementBL
    {
        OBTAROApiResult<StopObject> Create(StopObject obj);
        OBTAROApiResult<IEnumerable<StopObject>> CreateMany(IEnumerable<StopObject> objs);
        OBTAROApiResult<IEnumerable<StopObject>> GetStopObjects(RequestContext reqCxt);
        OBTAROApiResult<StopObject> GetStopObject(RequestContext reqCxt);

        OBTAROApiResult<IEnumerable<StopObject>> Update(IEnumerable<StopObject> objs);

        OBTAROApiResult<IEnumerable<StopObject>> UpdatePartial(IEnumerable<StopObject> objs);

        /// <summary>
        /// Returns a collection even though it looks up by ID, so callers must handle zero or
        /// several matches.
        /// </summary>
        OBTAROApiResult<IEnumerable<StopObject>> GetStopObjByID(RequestContext rctx);

        OBTAROApiResult<int> Delete(int obj);
        /// <summary>
        /// Deletes the many.
        /// </summary>
        /// <param name="objs">The objs.</param>
        /// <returns></returns>
        OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs);

        /// <summary>
        /// Gets the stop objects by object type identifier.
        /// </summary>
        /// <param name="requestContext">The request context.</param>
        /// <returns></returns>
        OBTAROApiResult<IEnumerable<StopObject>> GetStopObjectsByObjectTypeID(RequestContext requestContext);
    }
}
