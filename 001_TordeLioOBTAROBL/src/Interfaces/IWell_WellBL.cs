/*
 * Contract for creating wells, looking one up by ID, listing all wells and asking whether a well
 * is down.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IWell_WellBL
    {
        OBTAROApiResult<IEnumerable<Well>> CreateMany(IEnumerable<Well> objs);
        OBTAROApiResult<Well> Create(Well obj);
        OBTAROApiResult<Well> GetWellFromID(Int64 wellID);
        OBTAROApiResult<Boolean> IsWellDown(long wellID);
        /// <summary>
        /// Returns a List, unlike the IEnumerable from CreateMany.
        /// </summary>
        OBTAROApiResult<List<Well>> GetAllWells();

    }
}
