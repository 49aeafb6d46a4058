/*
 * Declares single and bulk creation of BitReading rows, along with lookup and query calls. Each
 * call returns its result wrapped in OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ICustomBitReadingsManagementBL
    {
        OBTAROApiResult<IEnumerable<BitReading>> CreateMany(IEnumerable<BitReading> objs, bool isFromRestore = false);
        OBTAROApiResult<BitReading> Create(BitReading objs);
        /// <summary>
        /// The lookup key is a CustomReading, not a BitReading, and the call can yield several
        /// rows.
        /// </summary>
        OBTAROApiResult<IEnumerable<BitReading>> GetEntitiesFromDB(CustomReading objs);
        OBTAROApiResult<IEnumerable<BitReading>> GetMany(RequestContext reqCxt);
    }
      
}
