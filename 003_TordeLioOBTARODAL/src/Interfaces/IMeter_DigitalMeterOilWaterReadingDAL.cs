/*
 * Declares the DigitalMeterOilWaterReading data-access contract: bulk update, bulk and single
 * create, single delete, lookup by example entity, RequestContext reads and GetAll.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_DigitalMeterOilWaterReadingDAL
    {
        /// <summary>
        /// Returns void; callers that need the stored state must read it back.
        /// </summary>
        void UpdateMany(IEnumerable<DigitalMeterOilWaterReading> objs);
        /// <summary>
        /// Both optional flags default to false when omitted.
        /// </summary>
        IEnumerable<DigitalMeterOilWaterReading> CreateMany(IEnumerable<DigitalMeterOilWaterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        DigitalMeterOilWaterReading Create(DigitalMeterOilWaterReading objs);
        /// <summary>
        /// Works on one entity at a time and reports success as a bool.
        /// </summary>
        bool Delete(DigitalMeterOilWaterReading obj);
        /// <summary>
        /// Takes a DigitalMeterOilWaterReading as the key and returns one record.
        /// </summary>
        DigitalMeterOilWaterReading GetEntityFromDB(DigitalMeterOilWaterReading objs);
        IEnumerable<DigitalMeterOilWaterReading> GetMany(RequestContext reqCxt);
        IEnumerable<DigitalMeterOilWaterReading> GetAll();
    }
}
