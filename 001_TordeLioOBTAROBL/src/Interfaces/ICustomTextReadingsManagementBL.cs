/*
 * Declares single and bulk creation of TextReading rows, a lookup by CustomReading and a query by
 * RequestContext, all wrapped in OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ICustomTextReadingsManagementBL
    {
        /// <summary>
        /// isFromRestore defaults to false when omitted.
        /// </summary>
        OBTAROApiResult<IEnumerable<TextReading>> CreateMany(IEnumerable<TextReading> objs, bool isFromRestore = false);
        OBTAROApiResult<TextReading> Create(TextReading objs);
        OBTAROApiResult<IEnumerable<TextReading>> GetEntitiesFromDB(CustomReading objs);
        OBTAROApiResult<IEnumerable<TextReading>> GetMany(RequestContext reqCxt);
    }
      
}
