/*
 * Declares the data-access contract for tanks: single and batch creation, a down-status check by
 * tank ID, and a context-scoped query.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;

    public interface ITank_TankManagementDAL
    {

        IEnumerable<Tank> CreateMany(IEnumerable<Tank> objs);
        Tank Create(Tank obj);
        /// <summary>
        /// Answers only yes or no for one tank ID.
        /// </summary>
        bool IsTankDown(long tankID);
        IEnumerable<DataEntities.Tank> GetMany(RequestContext req);
    }
}
