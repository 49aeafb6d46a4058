/*
 * Declares the data-access contract for single-phase oil tank readings: batch update, single and
 * batch creation, deletion, stored-entity lookup, a context-scoped query and an unfiltered query
 * for all readings.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.Model;
    public interface ITank_SinglePhaseOilTankReadingDAL
    {
        void UpdateMany(IEnumerable<SinglePhaseOilTankReading> objs);
        /// <summary>
        /// isFromRestore and isFromSync default to false.
        /// </summary>
        IEnumerable<SinglePhaseOilTankReading> CreateMany(IEnumerable<SinglePhaseOilTankReading> objs, bool isFromRestore = false, bool isFromSync = false);

        SinglePhaseOilTankReading Create(SinglePhaseOilTankReading obj);

        /// <summary>
        /// Delete reports success as a bool here, unlike the int returned by the run ticket
        /// contract.
        /// </summary>
        bool Delete(SinglePhaseOilTankReading obj);

        SinglePhaseOilTankReading GetEntityFromDB(SinglePhaseOilTankReading obj);

        IEnumerable<SinglePhaseOilTankReading> GetMany(RequestContext reqCxt);

        IEnumerable<SinglePhaseOilTankReading> GetAll();
    }

}
