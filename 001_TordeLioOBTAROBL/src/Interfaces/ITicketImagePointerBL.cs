/*
 * Business operations on TicketImagePointer entities: single and bulk creation, single or many
 * retrieval through a RequestContext, and deletion.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITicketImagePointerBL
    {
        OBTAROApiResult<TicketImagePointer> Create(TicketImagePointer obj);
        OBTAROApiResult<IEnumerable<TicketImagePointer>> CreateMany(IEnumerable<TicketImagePointer> objs, bool isFromRestore = false,
                bool isFromSync = false);
        OBTAROApiResult<TicketImagePointer> Get(RequestContext reqCxt);
        OBTAROApiResult<IEnumerable<TicketImagePointer>> GetMany(RequestContext rctx);
        /// <summary>
        /// Deletion takes both a ticket ID and a ticket type ID rather than a single key.
        /// </summary>
        OBTAROApiResult<long> Delete(long ticketId, long ticketTypeID);
    }
}
