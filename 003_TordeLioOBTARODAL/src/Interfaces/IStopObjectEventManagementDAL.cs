/*
 * Declares the data-access contract for stop object events: batch and single creation, lookup of
 * one or many by a request context, batch update, deletion by integer IDs, and a context-scoped
 * delete-all.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.Common.Requests;

    public interface IStopObjectEventManagementDAL
    {
        IEnumerable<StopObjectEvent> CreateMany(IEnumerable<StopObjectEvent> objs);

        StopObjectEvent Create(StopObjectEvent objs);

        StopObjectEvent Get(RequestContext reqCxt);

        IEnumerable<StopObjectEvent> GetMany(RequestContext reqCxt);

        IEnumerable<StopObjectEvent> Update(IEnumerable<StopObjectEvent> objs);

        /// <summary>
        /// Delete reports an int, while DeleteAll reports only a bool.
        /// </summary>
        int Delete(IEnumerable<int> lIDs);

        bool DeleteAll(RequestContext reqCxt);
    }
}
