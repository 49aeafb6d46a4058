using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Business-layer contract for odometer readings.
    /// </summary>
    public interface IMeter_OdoMeterReadingBL
    {
        OBTAROApiResult<bool> UpdateMany(IEnumerable<OdoMeterReading> objs);
        OBTAROApiResult<IEnumerable<OdoMeterReading>> CreateMany(IEnumerable<OdoMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<OdoMeterReading> Create(OdoMeterReading obj);
        /// <summary>
        /// Returns a bare bool rather than an OBTAROApiResult, so no error detail reaches the caller.
        /// </summary>
        bool Delete(OdoMeterReading obj);
        /// <summary>
        /// Fetches the stored copy that matches the given reading.
        /// </summary>
        OBTAROApiResult<OdoMeterReading> GetEntityFromDB(OdoMeterReading obj);
        OBTAROApiResult<IEnumerable<OdoMeterReading>> GetMany(Common.Requests.RequestContext rqctx);
    }
}
