/*
 * Declares create, read, update and delete operations for LactMeterReading records, in the same
 * member shape as the digital meter interfaces.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_LactMeterReadingDAL
    {
        /// <summary>
        /// Bulk update with a void result.
        /// </summary>
        void UpdateMany(IEnumerable<LactMeterReading> objs);
        /// <summary>
        /// isFromRestore and isFromSync both default to false.
        /// </summary>
        IEnumerable<LactMeterReading> CreateMany(IEnumerable<LactMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        LactMeterReading Create(LactMeterReading objs);
        /// <summary>
        /// Deletes one entity and answers with a bool.
        /// </summary>
        bool Delete(LactMeterReading obj);
        /// <summary>
        /// Keyed by an example LactMeterReading.
        /// </summary>
        LactMeterReading GetEntityFromDB(LactMeterReading objs);
        IEnumerable<LactMeterReading> GetMany(RequestContext reqCxt);
        IEnumerable<LactMeterReading> GetAll();
    }
}
