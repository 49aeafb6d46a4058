using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;

namespace TordeLio.OBTARO.DAL.Impls
{
    /// <summary>
    /// Ticket and sub reading counts per object and day, kept in CallLog. RouteDAL.
    /// SetCountsForSubReadings rebuilds the rows of a route; this class reads and edits them.
    /// </summary>
    public class TicketsCountDAL : ITicketsCountDAL
    {
        /// <summary>
        /// The count of one ticket kind (TicketName, e.g. "WellTest") of one object on the day of
        /// readingDate; null when no count is stored for that day.
        /// </summary>
        public int? GetTicketsCount(string ticketType, long objectID, DateTime readingDate)
        {
            DateTime fromDate = readingDate.Date;
            DateTime toDate = readingDate.Date.AddDays(1);
            using (mainEntities ctx = new mainEntities())
            {
                long? count = ctx.CallLog.Where(x => x.TicketName == ticketType && x.ObjectID == objectID
                                                   && x.ReadingDate >= fromDate && x.ReadingDate < toDate).Sum(x => x.TicketsCount);
                return count.HasValue ? (int?)count.Value : null;
            }
        }

        public IEnumerable<CallLog> CreateMany(IEnumerable<CallLog> objs)
        {
            IEnumerable<CallLog> retVal = null;
            using (mainEntities ctx = new mainEntities())
            {
                ctx.CallLog.AddRange(objs);
                if (ctx.SaveChanges() > 0)
                {
                    retVal = objs;
                }
            }
            return retVal;
        }

        public CallLog Create(CallLog obj)
        {
            CallLog retVal = null;
            using (mainEntities ctx = new mainEntities())
            {
                ctx.CallLog.Add(obj);
                if (ctx.SaveChanges() > 0)
                {
                    retVal = obj;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes the given rows by PK and returns the number of rows removed.
        /// </summary>
        public int DeleteMany(IEnumerable<CallLog> objs)
        {
            List<long> pks = objs.Select(x => x.PK).ToList();
            using (mainEntities ctx = new mainEntities())
            {
                ctx.CallLog.RemoveRange(ctx.CallLog.Where(x => pks.Contains(x.PK)));
                return ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Counts filtered by the RequestContext, null meaning "don't filter": route, stop, stop
        /// object (ObjectID), stop object type (ObjectTypeID) and attribute.
        /// </summary>
        public IEnumerable<CallLog> GetMany(RequestContext rctx)
        {
            using (mainEntities ctx = new mainEntities())
            {
                return ctx.CallLog.Where(x => (rctx.RouteID == null || x.RouteID == rctx.RouteID)
                                            && (rctx.StopID == null || x.StopID == rctx.StopID)
                                            && (rctx.StopObjectID == null || x.ObjectID == rctx.StopObjectID)
                                            && (rctx.StopObjectTypeID == null || x.ObjectTypeID == rctx.StopObjectTypeID)
                                            && (rctx.AttributeID == null || x.AttributeID == rctx.AttributeID)).Distinct().ToList();
            }
        }
    }
}
