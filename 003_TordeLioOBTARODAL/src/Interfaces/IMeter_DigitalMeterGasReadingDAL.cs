/*
 * Declares create, read, update and delete operations for DigitalMeterGasReading records,
 * including lookup by example entity, RequestContext reads and an unfiltered GetAll.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_DigitalMeterGasReadingDAL
    {
        /// <summary>
        /// Returns void, so updated entities are not handed back.
        /// </summary>
        void UpdateMany(IEnumerable<DigitalMeterGasReading> objs);
        /// <summary>
        /// The restore and sync flags default to false.
        /// </summary>
        IEnumerable<DigitalMeterGasReading> CreateMany(IEnumerable<DigitalMeterGasReading> objs, bool isFromRestore = false, bool isFromSync = false);
        DigitalMeterGasReading Create(DigitalMeterGasReading objs);
        /// <summary>
        /// Deletes one entity and returns a bool.
        /// </summary>
        bool Delete(DigitalMeterGasReading obj);
        /// <summary>
        /// The argument is an example DigitalMeterGasReading used as the key, and the result is a
        /// single record.
        /// </summary>
        DigitalMeterGasReading GetEntityFromDB(DigitalMeterGasReading objs);
        IEnumerable<DigitalMeterGasReading> GetMany(RequestContext reqCxt);
        IEnumerable<DigitalMeterGasReading> GetAll();
    }
}
