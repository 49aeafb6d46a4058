/*
 * Declares creation, bulk creation and retrieval of IntegerReading rows, each returning an
 * OBTAROApiResult wrapper.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ICustomIntegerReadingsManagementBL
    {
        /// <summary>
        /// isFromRestore is optional and false by default, so a restore caller must pass true
        /// explicitly.
        /// </summary>
        OBTAROApiResult<IEnumerable<IntegerReading>> CreateMany(IEnumerable<IntegerReading> objs, bool isFromRestore = false);
        OBTAROApiResult<IntegerReading> Create(IntegerReading objs);
        OBTAROApiResult<IEnumerable<IntegerReading>> GetEntitiesFromDB(CustomReading objs);
        OBTAROApiResult<IEnumerable<IntegerReading>> GetMany(RequestContext reqCxt);
    }
      
}
