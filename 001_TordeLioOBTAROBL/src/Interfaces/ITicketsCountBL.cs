using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITicketsCountBL
    {
        /// <summary>
        /// The count is nullable, so a missing value stays distinct from zero.
        /// </summary>
        OBTAROApiResult<int?> GetTicketsCount(string ticketType, Int64 objectID, DateTime readingDate);
        OBTAROApiResult<IEnumerable<CallLog>> CreateMany(IEnumerable<CallLog> objs);
        OBTAROApiResult<CallLog> Create(CallLog obj);
        /// <summary>
        /// Returns a plain int instead of an OBTAROApiResult, unlike the other members here.
        /// </summary>
        int DeleteMany(IEnumerable<CallLog> obj);
        OBTAROApiResult<IEnumerable<CallLog>> GetMany(RequestContext rctx);
    }
}
