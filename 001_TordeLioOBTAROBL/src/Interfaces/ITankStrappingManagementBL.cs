/*
 * Single and bulk creation of TankStrapping entities, and retrieval by strapping ID from a
 * RequestContext; the bulk method's restore flag defaults to false.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITankStrappingManagementBL
    {
        OBTAROApiResult<IEnumerable<TankStrapping>> CreateMany(IEnumerable<TankStrapping> objs, bool isFromRestore = false);

        OBTAROApiResult<TankStrapping> Create(TankStrapping obj);

        OBTAROApiResult<IEnumerable<TankStrapping>> GetManyByStrappingID(RequestContext req);
    }
}
