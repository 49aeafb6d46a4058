/*
 * Declares single and bulk creation of DateReading rows, plus a lookup keyed by CustomReading and
 * a query by RequestContext, each wrapped in OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ICustomDateTimeReadingsManagementBL
    {
        /// <summary>
        /// isFromRestore defaults to false, so ordinary callers can leave it out.
        /// </summary>
        OBTAROApiResult<IEnumerable<DateReading>> CreateMany(IEnumerable<DateReading> objs, bool isFromRestore = false);
        OBTAROApiResult<DateReading> Create(DateReading objs);
        OBTAROApiResult<IEnumerable<DateReading>> GetEntitiesFromDB(CustomReading objs);
        OBTAROApiResult<IEnumerable<DateReading>> GetMany(RequestContext reqCxt);
    }
      
}
