/*
 * Declares the data-access contract for well down-time events: single and batch creation,
 * stored-entity lookup, deletion, and a context-scoped query.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;

    public interface IWell_DownTimeEventDAL
    {
        /// <summary>
        /// isFromRestore and isFromSync default to false, so ordinary callers can omit them.
        /// </summary>
        IEnumerable<DownTimeEvent> CreateMany(IEnumerable<DownTimeEvent> objs, bool isFromRestore = false, bool isFromSync = false);

        DownTimeEvent Create(DownTimeEvent obj);

        DownTimeEvent GetEntityFromDB(DownTimeEvent obj);

        int Delete(DownTimeEvent obj);

        IEnumerable<DataEntities.DownTimeEvent> GetMany(RequestContext rctx);
    }
}
