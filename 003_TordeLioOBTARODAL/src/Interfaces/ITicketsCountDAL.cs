/*
 * Declares the data-access contract for ticket counts and call logs: a nullable count per ticket
 * type, object and date, plus creation, deletion and context queries for call log entries.
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;

    public interface ITicketsCountDAL
    {
        /// <summary>
        /// The count is int?, so callers must handle a null result.
        /// </summary>
        int? GetTicketsCount(string ticketType, long objectID, DateTime readingDate);
        IEnumerable<CallLog> CreateMany(IEnumerable<CallLog> objs);
        CallLog Create(CallLog obj);
        int DeleteMany(IEnumerable<CallLog> obj);
        IEnumerable<DataEntities.CallLog> GetMany(RequestContext rctx);
    }
}
