/*
 * Declares creation of meters, one at a time or in bulk, each result wrapped in an
 * OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IMeter_MeterReadingBL
    {
        OBTAROApiResult<IEnumerable<Meter>> CreateMany(IEnumerable<Meter> objs);
        OBTAROApiResult<Meter> Create(Meter obj);
    }
}
