/*
 * Declares the data-access contract for well readings: batch update, single and batch creation,
 * deletion, stored-entity lookup, a context-scoped query and an unfiltered query for all readings.
 */
namespace TordeLio.OBTARO.DAL.Interfaces
{
    using System.Collections.Generic;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    public interface IWell_WellReadingDAL
    {
        /// <summary>
        /// Returns nothing, so callers get no per-row result from the update.
        /// </summary>
        void UpdateMany(IEnumerable<WellReading> objs);

        IEnumerable<WellReading> CreateMany(IEnumerable<DataEntities.WellReading> objs, bool isFromRestore = false, bool isFromSync = false);

        WellReading Create(WellReading objs);

        bool Delete(WellReading obj);

        WellReading GetEntityFromDB(DataEntities.WellReading objs);

        IEnumerable<DataEntities.WellReading> GetMany(RequestContext rctx);

        IEnumerable<DataEntities.WellReading> GetAll();
    }
}
