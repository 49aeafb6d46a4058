/*
 * Declares update, create, delete and read operations for DigitalMeterGasReading. Bulk creation
 * carries optional restore and sync flags, and GetEntityFromDB takes a reading as its lookup
 * argument.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// IMeter_DigitalMeterGasReading
    /// </summary>
    public interface IMeter_DigitalMeterGasReadingBL
    {
        /// <summary>
        /// Delete returns a plain bool while the other members wrap their results in OBTAROApiResult.
        /// </summary>
        OBTAROApiResult<bool> UpdateMany(IEnumerable<DigitalMeterGasReading> objs);
        /// <summary>
        /// Both flags are false when omitted. A caller can set just one of them by passing it as a
        /// named argument.
        /// </summary>
        OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> CreateMany(IEnumerable<DigitalMeterGasReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<DigitalMeterGasReading> Create(DigitalMeterGasReading obj);
        bool Delete(DigitalMeterGasReading obj);
        /// <summary>
        /// Takes a DigitalMeterGasReading as the lookup key and returns a single record rather than
        /// a list.
        /// </summary>
        OBTAROApiResult<DigitalMeterGasReading> GetEntityFromDB(DigitalMeterGasReading obj);
        OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> GetMany(RequestContext rqctx);
        /// <summary>
        /// GetAll takes no arguments, while GetMany filters through the RequestContext.
        /// </summary>
        OBTAROApiResult<IEnumerable<DigitalMeterGasReading>> GetAll();
    }
}
