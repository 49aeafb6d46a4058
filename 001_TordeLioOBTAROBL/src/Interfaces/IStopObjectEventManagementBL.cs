/*
 * Business operations on StopObjectEvent entities: single and bulk creation, single or many
 * retrieval, bulk update, deletion by integer ID, and a DeleteAll scoped by a RequestContext.
 */
using System.Collections.Generic;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IStopObjectEventManagementBL
    {
        OBTAROApiResult<StopObjectEvent> Create(StopObjectEvent obj);
        OBTAROApiResult<IEnumerable<StopObjectEvent>> CreateMany(IEnumerable<StopObjectEvent> objs);
        OBTAROApiResult<StopObjectEvent> Get(RequestContext reqCxt);

        OBTAROApiResult<IEnumerable<StopObjectEvent>> GetMany(RequestContext reqCxt);

        OBTAROApiResult<IEnumerable<StopObjectEvent>> Update(IEnumerable<StopObjectEvent> objs);

        OBTAROApiResult<int> Delete(int obj);

        /// <summary>
        /// Takes a RequestContext rather than IDs, and reports only success as a bool.
        /// </summary>
        OBTAROApiResult<bool> DeleteAll(RequestContext reqCxt);
    }
}
