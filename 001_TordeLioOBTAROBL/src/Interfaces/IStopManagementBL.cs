/*
 * Business operations on stops: single and bulk creation, retrieval through a RequestContext, full
 * and partial bulk update, and deletion by integer ID, singly or in bulk.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IStopManagementBL
    {
        #region Methods
        OBTAROApiResult<Stop> Create(Stop obj);
        OBTAROApiResult<IEnumerable<Stop>> CreateMany(IEnumerable<Stop> objs);
        OBTAROApiResult<Stop> GetStop(RequestContext reqCxt);

        OBTAROApiResult<IEnumerable<Stop>> GetStops(RequestContext reqCxt);

        OBTAROApiResult<IEnumerable<Stop>> Update(IEnumerable<Stop> objs);

        /// <summary>
        /// isFromDynRouting defaults to false, so callers that omit it need not change.
        /// </summary>
        OBTAROApiResult<IEnumerable<Stop>> UpdatePartial(IEnumerable<Stop> objs, bool isFromDynRouting=false);

        OBTAROApiResult<int> Delete(int obj);
        /// <summary>
        /// Bulk Stop deletion
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        OBTAROApiResult<int> DeleteMany(IEnumerable<int> objs);
        #endregion
    }
}
