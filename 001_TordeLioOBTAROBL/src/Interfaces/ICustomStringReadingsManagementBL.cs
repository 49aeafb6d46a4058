/*
 * Declares creation, bulk creation and retrieval of StringReading rows. Each call returns an
 * OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ICustomStringReadingsManagementBL
    {
        OBTAROApiResult<IEnumerable<StringReading>> CreateMany(IEnumerable<StringReading> objs, bool isFromRestore = false);
        OBTAROApiResult<StringReading> Create(StringReading objs);
        /// <summary>
        /// The argument is a CustomReading, and the result is a sequence of string rows.
        /// </summary>
        OBTAROApiResult<IEnumerable<StringReading>> GetEntitiesFromDB(CustomReading objs);
        OBTAROApiResult<IEnumerable<StringReading>> GetMany(RequestContext reqCxt);
    }
      
}
