using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// IMeter_LactMeterReading
    /// </summary>
    public interface IMeter_LactMeterReadingBL
    {
        /// <summary>
        /// Delete returns a plain bool while the other members wrap their results in OBTAROApiResult.
        /// </summary>
        OBTAROApiResult<bool> UpdateMany(IEnumerable<LactMeterReading> objs);
        /// <summary>
        /// Both flags default to false; restore and sync callers must set them explicitly.
        /// </summary>
        OBTAROApiResult<IEnumerable<LactMeterReading>> CreateMany(IEnumerable<LactMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<LactMeterReading> Create(LactMeterReading obj);
        bool Delete(LactMeterReading obj);
        OBTAROApiResult<LactMeterReading> GetEntityFromDB(LactMeterReading obj);
        /// <summary>
        /// Filtered reads go through the request context; GetAll takes no filter.
        /// </summary>
        OBTAROApiResult<IEnumerable<LactMeterReading>> GetMany(RequestContext rqctx);
        OBTAROApiResult<IEnumerable<LactMeterReading>> GetAll();
    }
}
