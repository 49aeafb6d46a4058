/*
 * Declares the data-access contract for dual-phase oil and water tank readings: batch update,
 * single and batch creation, deletion, lookup of a stored entity, a context-scoped query and an
 * unfiltered query for all readings.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    public interface ITank_DualPhaseOilWaterTankReadingDAL
    {
        void UpdateMany(IEnumerable<DualPhaseOilWaterTankReading> objs);
        /// <summary>
        /// isFromRestore and isFromSync both default to false, so callers outside restore or sync
        /// paths can omit them.
        /// </summary>
        IEnumerable<DualPhaseOilWaterTankReading> CreateMany(IEnumerable<DataEntities.DualPhaseOilWaterTankReading> objs, bool isFromRestore = false, bool isFromSync = false);

        DualPhaseOilWaterTankReading Create(DualPhaseOilWaterTankReading obj);

        bool Delete(DualPhaseOilWaterTankReading obj);

        /// <summary>
        /// The lookup takes an entity rather than an ID.
        /// </summary>
        DualPhaseOilWaterTankReading GetEntityFromDB(DualPhaseOilWaterTankReading obj);

        IEnumerable<DataEntities.DualPhaseOilWaterTankReading> GetMany(RequestContext reqCxt);

        IEnumerable<DataEntities.DualPhaseOilWaterTankReading> GetAll();
    }
}
