/*
 * Single and bulk creation of OrficeMeterReading entities and fetching the stored copy of a given
 * one; the bulk method's restore and sync flags default to false.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IMeter_OrficeMeterReadingBL
    {
        OBTAROApiResult<IEnumerable<OrficeMeterReading>> CreateMany(IEnumerable<OrficeMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<OrficeMeterReading> Create(OrficeMeterReading obj);
        OBTAROApiResult<OrficeMeterReading> GetEntityFromDB(OrficeMeterReading obj);
    }
}
