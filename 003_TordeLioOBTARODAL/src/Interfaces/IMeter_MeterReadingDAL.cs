/*
 * Declares single and bulk creation plus RequestContext reads for Meter records. There are no
 * update or delete members and no restore or sync flags.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_MeterReadingDAL
    {
        IEnumerable<Meter> CreateMany(IEnumerable<Meter> objs);
        Meter Create(Meter objs);
        IEnumerable<Meter> GetMany(RequestContext reqCxt);
    }
}
