/*
 * Declares the data-access contract for tank strapping rows: lookup by strapping ID through a
 * request context, single and batch creation, and a general context-scoped query.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;

    public interface ITankStrappingManagementDAL
    {
        IEnumerable<TankStrapping> GetManyByStrappingID(RequestContext reqCxt);
        /// <summary>
        /// isFromRestore defaults to false.
        /// </summary>
        IEnumerable<TankStrapping> CreateMany(IEnumerable<TankStrapping> objs, bool isFromRestore = false);
        TankStrapping Create(TankStrapping obj);
        IEnumerable<TankStrapping> GetMany(RequestContext reqCxt);
    }
}
