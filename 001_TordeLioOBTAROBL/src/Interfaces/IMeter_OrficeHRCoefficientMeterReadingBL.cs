/*
 * Single and bulk creation of OrficeHRCoefficientMeterReading entities, plus fetching the stored
 * copy matching a given entity; only the bulk method takes the restore and sync flags, both
 * defaulting to false.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IMeter_OrficeHRCoefficientMeterReadingBL
    {
        OBTAROApiResult<IEnumerable<OrficeHRCoefficientMeterReading>> CreateMany(IEnumerable<OrficeHRCoefficientMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<OrficeHRCoefficientMeterReading> Create(OrficeHRCoefficientMeterReading obj);
        OBTAROApiResult<OrficeHRCoefficientMeterReading> GetEntityFromDB(OrficeHRCoefficientMeterReading obj);
    }
}
