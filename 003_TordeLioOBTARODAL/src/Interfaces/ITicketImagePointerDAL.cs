/*
 * Declares the data-access contract for ticket image pointers: single and batch creation, lookup
 * of one or many by request context, and deletion by ticket.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    public interface ITicketImagePointerDAL
    {
        TicketImagePointer Create(TicketImagePointer obj);
        IEnumerable<TicketImagePointer> CreateMany(IEnumerable<TicketImagePointer> objs, bool isFromRestore = false, bool isFromSync = false);
        TicketImagePointer Get(RequestContext reqCxt);
        IEnumerable<DataEntities.TicketImagePointer> GetMany(RequestContext rctx);
        /// <summary>
        /// Deletion is keyed by ticket ID and ticket type ID together, because one ID alone does
        /// not select the ticket.
        /// </summary>
        long Delete(long ticketId, long ticketTypeID);
    }

}
