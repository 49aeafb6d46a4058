/*
 * Declares business-layer operations on meter tickets: single and bulk creation, bulk update,
 * fetching the stored copy of a given ticket, deletion, filtered retrieval by request context, and
 * lookup of a meter's previous ticket before a date.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Business-layer contract for LACT meter tickets, each result wrapped in an OBTAROApiResult.
    /// </summary>
    public interface IMeter_LactTicketReadingBL
    {
        OBTAROApiResult<bool> UpdateMany(IEnumerable<MeterLactTicket> objs);
        /// <summary>
        /// Both flags default to false, so a plain call passes only the collection.
        /// </summary>
        OBTAROApiResult<IEnumerable<MeterLactTicket>> CreateMany(IEnumerable<MeterLactTicket> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<MeterLactTicket> Create(MeterLactTicket obj);
        OBTAROApiResult<MeterLactTicket> GetEntityFromDB(MeterLactTicket obj);
        OBTAROApiResult<int> Delete(MeterLactTicket obj);
        OBTAROApiResult<IEnumerable<MeterLactTicket>> GetMany(Common.Requests.RequestContext rqctx);
        OBTAROApiResult<MeterLactTicket> GetPrevTicket(long meterID, DateTime ticketDate);
    }
}
