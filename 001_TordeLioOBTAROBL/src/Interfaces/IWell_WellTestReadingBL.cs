/*
 * Contract for creating, updating, deleting and looking up WellTest records, including a
 * RequestContext query and a lookup of an earlier ticket.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IWell_WellTestReadingBL
    {
        OBTAROApiResult<bool> UpdateMany(IEnumerable<WellTest> objs);
        OBTAROApiResult<IEnumerable<WellTest>> CreateMany(IEnumerable<WellTest> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<WellTest> Create(WellTest obj);
        OBTAROApiResult<WellTest> GetEntityFromDB(WellTest obj);
        OBTAROApiResult<int> Delete(WellTest obj);
        OBTAROApiResult<IEnumerable<WellTest>> GetMany(RequestContext rctx);
        /// <summary>
        /// Takes a well ID and a ticket date; how the earlier WellTest is chosen is left to the
        /// implementation.
        /// </summary>
        OBTAROApiResult<WellTest> GetPrevTicket(Int64 wellID, DateTime ticketDate);
    }
}
