/*
 * Business operations on SinglePhaseOilTankReading entities: single and bulk creation, bulk
 * update, deletion, fetching the stored copy of a given reading, filtered retrieval by
 * RequestContext, and unfiltered retrieval of all readings.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITank_SinglePhaseOilTankReadingBL
    {
        /// <summary>
        /// Reports the bulk outcome as one bool, not the updated entities.
        /// </summary>
        OBTAROApiResult<bool> UpdateMany(IEnumerable<SinglePhaseOilTankReading> objs);

        OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> CreateMany(IEnumerable<SinglePhaseOilTankReading> objs, bool isFromRestore = false, bool isFromSync = false);

        OBTAROApiResult<SinglePhaseOilTankReading> Create(SinglePhaseOilTankReading obj);

        /// <summary>
        /// Returns a bare bool rather than an OBTAROApiResult.
        /// </summary>
        bool Delete(SinglePhaseOilTankReading obj);

        OBTAROApiResult<SinglePhaseOilTankReading> GetEntityFromDB(SinglePhaseOilTankReading obj);
        OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> GetMany(Common.Requests.RequestContext reqCxt);

        /// <summary>
        /// Takes no filter, unlike GetMany.
        /// </summary>
        OBTAROApiResult<IEnumerable<SinglePhaseOilTankReading>> GetAll();
    }
}
