/*
 * Declares create, bulk create, query and bulk delete for ErrorReading records, all wrapped in
 * OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IErrorReadingsBL
    {
        OBTAROApiResult<ErrorReading> Create(ErrorReading obj);
        OBTAROApiResult<IEnumerable<ErrorReading>> GetErrorReadings(RequestContext reqCxt);
        OBTAROApiResult<IEnumerable<ErrorReading>> CreateMany(IEnumerable<ErrorReading> objs, bool isFromRestore = false);
        /// <summary>
        /// The route ids arrive as one string rather than a collection.
        /// </summary>
        OBTAROApiResult<bool> DeleteAll(string routeIds);
    }
}
