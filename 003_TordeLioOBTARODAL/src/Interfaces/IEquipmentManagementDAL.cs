/*
 * Declares single and bulk creation plus RequestContext-based reads for Equipment records. The
 * bulk create has no restore or sync flags.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IEquipmentManagementDAL
    {
        IEnumerable<Equipment> CreateMany(IEnumerable<Equipment> objs);
        Equipment Create(Equipment objs);
        IEnumerable<Equipment> GetMany(RequestContext rctx);
    }
}
