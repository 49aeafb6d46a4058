/*
 * Contract for batch and single create, update, delete and query of WellReading records; most
 * members return OBTAROApiResult wrappers.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IWell_WellReadingBL
    {
        OBTAROApiResult<bool> UpdateMany(IEnumerable<WellReading> objs);
        /// <summary>
        /// Both flags default to false for ordinary calls.
        /// </summary>
        OBTAROApiResult<IEnumerable<WellReading>> CreateMany(IEnumerable<WellReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<WellReading> Create(WellReading obj);
        /// <summary>
        /// Returns a bare Boolean rather than an OBTAROApiResult, unlike the other members.
        /// </summary>
        Boolean Delete(WellReading obj);
        OBTAROApiResult<WellReading> GetEntityFromDB(WellReading obj);
        OBTAROApiResult<IEnumerable<WellReading>> GetMany(RequestContext rqctx);
        OBTAROApiResult<IEnumerable<WellReading>> GetAll();

    }
}
