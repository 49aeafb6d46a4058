/*
 * Business operations on DualPhaseOilWaterTankReading entities: single and bulk creation, bulk
 * update, deletion, fetching the stored copy of a given reading, filtered retrieval by
 * RequestContext, and unfiltered retrieval of all readings.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITank_DualPhaseOilWaterTankReadingBL
    {
        /// <summary>
        /// Reports the bulk outcome as one bool, not the updated entities.
        /// </summary>
        OBTAROApiResult<bool> UpdateMany(IEnumerable<DualPhaseOilWaterTankReading> objs);

        OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> CreateMany(IEnumerable<DualPhaseOilWaterTankReading> objs, bool isFromRestore = false, bool isFromSync = false);

        OBTAROApiResult<DualPhaseOilWaterTankReading> Create(DualPhaseOilWaterTankReading obj);

        /// <summary>
        /// Returns a bare bool rather than an OBTAROApiResult.
        /// </summary>
        bool Delete(DualPhaseOilWaterTankReading obj);

        OBTAROApiResult<DualPhaseOilWaterTankReading> GetEntityFromDB(DualPhaseOilWaterTankReading obj);
        OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> GetMany(Common.Requests.RequestContext reqCxt);

        /// <summary>
        /// Takes no filter, unlike GetMany.
        /// </summary>
        OBTAROApiResult<IEnumerable<DualPhaseOilWaterTankReading>> GetAll();
    }
}
