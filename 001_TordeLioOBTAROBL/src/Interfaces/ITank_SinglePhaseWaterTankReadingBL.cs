/*
 * Business operations on SinglePhaseWaterTankReading entities: single and bulk creation, bulk
 * update, deletion, fetching the stored copy of a given reading, filtered retrieval by
 * RequestContext, and unfiltered retrieval of all readings.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITank_SinglePhaseWaterTankReadingBL
    {
        /// <summary>
        /// Reports the bulk outcome as one bool, not the updated entities.
        /// </summary>
        OBTAROApiResult<bool> UpdateMany(IEnumerable<SinglePhaseWaterTankReading> objs);

        OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> CreateMany(IEnumerable<SinglePhaseWaterTankReading> objs, bool isFromRestore = false, bool isFromSync = false);

        OBTAROApiResult<SinglePhaseWaterTankReading> Create(SinglePhaseWaterTankReading obj);

        /// <summary>
        /// Returns a bare bool rather than an OBTAROApiResult.
        /// </summary>
        bool Delete(SinglePhaseWaterTankReading obj);

        OBTAROApiResult<SinglePhaseWaterTankReading> GetEntityFromDB(SinglePhaseWaterTankReading obj);
        OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> GetMany(Common.Requests.RequestContext reqCxt);

        /// <summary>
        /// Takes no filter, unlike GetMany.
        /// </summary>
        OBTAROApiResult<IEnumerable<SinglePhaseWaterTankReading>> GetAll();
    }
}
