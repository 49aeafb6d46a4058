/*
 * Declares creation, bulk creation and retrieval of DecimalReading rows. Every result is wrapped
 * in OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;
namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ICustomDecimalReadingsManagementBL
    {
        OBTAROApiResult<IEnumerable<DecimalReading>> CreateMany(IEnumerable<DecimalReading> objs, bool isFromRestore = false);
        OBTAROApiResult<DecimalReading> Create(DecimalReading objs);
        /// <summary>
        /// Takes the parent CustomReading and returns a collection, so several decimal rows can
        /// come back for one reading.
        /// </summary>
        OBTAROApiResult<IEnumerable<DecimalReading>> GetEntitiesFromDB(CustomReading objs);
        OBTAROApiResult<IEnumerable<DecimalReading>> GetMany(RequestContext reqCxt);
    }

}
