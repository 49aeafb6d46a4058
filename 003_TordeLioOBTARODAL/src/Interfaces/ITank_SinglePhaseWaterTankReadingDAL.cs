/*
 * Declares the data-access contract for single-phase water tank readings, with the same shape as
 * the oil reading contract: batch update, creation, deletion, stored-entity lookup, context query
 * and all-readings query.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    public interface ITank_SinglePhaseWaterTankReadingDAL
    {
        void UpdateMany(IEnumerable<SinglePhaseWaterTankReading> objs);
        /// <summary>
        /// Both flags default to false.
        /// </summary>
        IEnumerable<SinglePhaseWaterTankReading> CreateMany(IEnumerable<SinglePhaseWaterTankReading> objs, bool isFromRestore = false, bool isFromSync = false);
        SinglePhaseWaterTankReading Create(SinglePhaseWaterTankReading obj);
        bool Delete(SinglePhaseWaterTankReading obj);
        SinglePhaseWaterTankReading GetEntityFromDB(SinglePhaseWaterTankReading obj);
        IEnumerable<SinglePhaseWaterTankReading> GetMany(RequestContext reqCxt);
        IEnumerable<SinglePhaseWaterTankReading> GetAll();
    }
}
