/*
 * Declares creation, bulk creation and querying of Equipment, each wrapped in OBTAROApiResult.
 * CreateMany takes no restore or sync flags.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IEquipmentBL
    {
        OBTAROApiResult<IEnumerable<Equipment>> CreateMany(IEnumerable<Equipment> objs);
        OBTAROApiResult<Equipment> Create(Equipment objs);
        OBTAROApiResult<IEnumerable<Equipment>> GetMany(RequestContext reqCxt);
    }
}
