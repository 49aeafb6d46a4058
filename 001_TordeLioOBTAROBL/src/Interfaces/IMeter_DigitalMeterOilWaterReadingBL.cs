/*
 * Declares update, create, delete and read operations for DigitalMeterOilWaterReading. CreateMany
 * takes optional restore and sync flags, and GetEntityFromDB looks up a record using a reading as
 * its argument.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// IMeter_DigitalMeterOilWaterReading
    /// </summary>
    public interface IMeter_DigitalMeterOilWaterReadingBL
    {
        /// <summary>
        /// Delete returns a plain bool while the other members wrap their results in OBTAROApiResult.
        /// </summary>
        OBTAROApiResult<bool> UpdateMany(IEnumerable<DigitalMeterOilWaterReading> objs);
        /// <summary>
        /// isFromRestore and isFromSync both default to false, so a call that sets only the sync
        /// flag must name it.
        /// </summary>
        OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> CreateMany(IEnumerable<DigitalMeterOilWaterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<DigitalMeterOilWaterReading> Create(DigitalMeterOilWaterReading obj);
        bool Delete(DigitalMeterOilWaterReading obj);
        /// <summary>
        /// Returns one DigitalMeterOilWaterReading for the given reading rather than a collection.
        /// </summary>
        OBTAROApiResult<DigitalMeterOilWaterReading> GetEntityFromDB(DigitalMeterOilWaterReading obj);
        OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> GetMany(RequestContext rqctx);
        /// <summary>
        /// GetAll has no filter; GetMany narrows its results by the request context.
        /// </summary>
        OBTAROApiResult<IEnumerable<DigitalMeterOilWaterReading>> GetAll();
    }
}
