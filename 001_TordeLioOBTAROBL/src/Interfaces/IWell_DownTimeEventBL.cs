/*
 * Contract for storing, fetching and deleting DownTimeEvent records, with single and batch
 * creation and a RequestContext-based query, all returning OBTAROApiResult wrappers.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IWell_DownTimeEventBL
    {
        /// <summary>
        /// Both flags default to false, so ordinary callers pass only the collection.
        /// </summary>
        OBTAROApiResult<IEnumerable<DownTimeEvent>> CreateMany(IEnumerable<DownTimeEvent> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<DownTimeEvent> Create(DownTimeEvent obj);
        OBTAROApiResult<DownTimeEvent> GetEntityFromDB(DownTimeEvent obj);
        OBTAROApiResult<int> Delete(DownTimeEvent obj);
        OBTAROApiResult<IEnumerable<DownTimeEvent>> GetMany(RequestContext rqctx);

    }
}
