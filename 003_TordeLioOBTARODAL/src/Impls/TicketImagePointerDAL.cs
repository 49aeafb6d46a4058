using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using System.IO;

namespace TordeLio.OBTARO.DAL.Impls
{
    /// <summary>
    /// which implment the ITicketImagePointerDAL interface.
    /// </summary>
    public class TicketImagePointerDAL : ITicketImagePointerDAL
    {
        /// <summary>
        /// Creates a new ticket image entity into the database.
        /// </summary>
        /// <param name="curObj">The new TicketImagePointer entity object</param>
        /// <returns>The TicketImagePointer entity object that is created.  null if nothing creates successfully.</returns>
        public TicketImagePointer Create(TicketImagePointer curObj)
        {
            TicketImagePointer resultObj = null;
            using (mainEntities context = new mainEntities())
            {
                // A pointer is keyed by ticket ID plus ticket type; this count decides between a
                // plain insert and a delete-then-insert replace.
                if (context.TicketImagePointer.Where(x => x.TicketID.Value == curObj.TicketID.Value
                    && x.TicketTypeID.Value == curObj.TicketTypeID).ToList().Count <= 0)
                {
                    context.TicketImagePointer.Add(curObj);
                }
                else
                {
                    // Replacement path: the existing row for this ticket and type is deleted and
                    // saved first, so the insert below never meets an older row with the same
                    // ticket and type.
                    TicketImagePointer existObj = context.TicketImagePointer.Where(x => x.TicketID.Value == curObj.TicketID.Value && x.TicketTypeID.Value == curObj.TicketTypeID.Value).First();
                    if (existObj != null)
                    {
                        context.TicketImagePointer.Attach(existObj);
                        context.Entry(existObj).State = System.Data.Entity.EntityState.Deleted;
                        context.TicketImagePointer.Remove(existObj);
                        context.SaveChanges();

                        // curObj is marked Added explicitly so it is inserted as a new row even if
                        // it arrives with a key already set.
                        context.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        context.TicketImagePointer.Add(curObj);
                    }
                }
                // On the replace path this second save only counts the insert, because the delete
                // was already saved above; a result of 0 returns null.
                if (context.SaveChanges() > 0)
                {
                    resultObj = curObj;
                }
            }
            return resultObj;
        }

        /// <summary>
        /// Creates a batch of new ticket image entities into the database.
        /// </summary>
        /// <param name="objs">The new batch of TicketImagePointer entity objectss</param>
        /// <param name="isFromRestore">To check if the TicketImagePointer entities are creating while restore the TicketImagePointer data</param>
        /// <returns>The batch of TicketImagePointer entity objects that are created.  null if nothing creates successfully.</returns>
        public IEnumerable<TicketImagePointer> CreateMany(IEnumerable<TicketImagePointer> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<TicketImagePointer> resultObjs = null;
            using (mainEntities context = new mainEntities())
            {
                if (!isFromRestore)
                {
                    foreach (var appEntry in objs)
                    {
                        TicketImagePointer curObj = null;
                        // When sync is not set, or no stored row matches, the entry is added as a
                        // new row below.
                        if (isFromSync)
                        {
                            // AsNoTracking keeps the found row out of the context, so attaching
                            // appEntry with the same PK below does not clash with a tracked copy.
                            curObj = context.TicketImagePointer.AsNoTracking()
                                .FirstOrDefault(x => x.RouteID == appEntry.RouteID && x.StopID == appEntry.StopID && x.StopObjectID == appEntry.StopObjectID
                                    && x.TicketID == appEntry.TicketID && x.TicketTypeID == appEntry.TicketTypeID && x.TicketDate == appEntry.TicketDate);
                            if (curObj != null)
                            {
                                // The incoming entry takes over the stored key and is saved as an
                                // update; ShouldSync is cleared on the stored row.
                                appEntry.PK = curObj.PK;
                                appEntry.ShouldSync = null;
                                context.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                            }
                        }
                        if (curObj == null)
                        {
                            context.TicketImagePointer.Add(appEntry);
                        }
                    }
                }
                else
                {
                    foreach (var obj in objs)
                    {
                        // Restored pointers hold a relative image name; it is rebased under the
                        // Images folder beside the executable, e.g. "a.jpg" becomes "<exe
                        // folder>\Images\a.jpg".
                        obj.ImageURL = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "Images", obj.ImageURL);
                        context.Entry(obj).State = System.Data.Entity.EntityState.Added;
                        context.TicketImagePointer.Add(obj);
                    }
                }
                if (context.SaveChanges() > 0)
                {
                    // Returns the same sequence that was passed in, not a re-read from the
                    // database.
                    resultObjs = objs;
                }
            }
            return resultObjs;
        }

        /// <summary>
        /// Gets a ticket image entity based on the given ticket ID and ticket type.
        /// </summary>
        /// <param name="reqCxt">The request object that contained the needed parameters</param>
        /// <returns>The TicketImagePointer entity object of a given ticket.  If no one satisfy the condition, null will be returned.</returns>
        public TicketImagePointer Get(RequestContext reqCxt)
        {
            TicketImagePointer resultObj = null;
            using (mainEntities context = new mainEntities())
            {
                // SingleOrDefault throws if more than one pointer shares this ticket and type.
                resultObj = context.TicketImagePointer
                    .Where(x => x.TicketID.Value == reqCxt.TicketID.Value && x.TicketTypeID.Value == reqCxt.TicketTypeID.Value).SingleOrDefault();
            }
            return resultObj;
        }

        /// <summary>
        /// RequestLevel "All" returns every pointer, unless a Sync, Count or NoSync mode asks for
        /// ShouldSync. Otherwise the RequestContext filters apply, null meaning "don't filter":
        /// route, stop, stop object, ticket and ticket type.
        /// </summary>
        public IEnumerable<TicketImagePointer> GetMany(RequestContext rctx)
        {
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            bool all = shouldSync == null && rctx.RequestLevel == "All";
            using (mainEntities context = new mainEntities())
            {
                return context.TicketImagePointer.Where(x => all || ((rctx.RouteID == null || x.RouteID == rctx.RouteID)
                                                    && (rctx.StopID == null || x.StopID == rctx.StopID)
                                                    && (rctx.StopObjectID == null || x.StopObjectID == rctx.StopObjectID)
                                                    && (rctx.TicketID == null || x.TicketID == rctx.TicketID)
                                                    && (rctx.TicketTypeID == null || x.TicketTypeID == rctx.TicketTypeID)
                                                    && (shouldSync == null || x.ShouldSync == shouldSync))).Distinct().ToList();
            }
        }

        /// <summary>
        /// Deletes a ticket image entity based on the given ticket ID and ticket type.  Also will delete the image in the file repository by the pointer stored in the entity.
        /// </summary>
        /// <param name="ticketId">the inputed ticket ID</param>
        /// <param name="ticketTypeID">the inputed ticket type</param>
        /// <returns>The number of the data updated.  If nothing deleted, 0 will be returned.</returns>
        public long Delete(long ticketId, long ticketTypeID)
        {
            int affectedRows = 0;
            using (mainEntities context = new mainEntities())
            {
                var targetObj = context.TicketImagePointer.SingleOrDefault(x => x.TicketID.Value == ticketId && x.TicketTypeID.Value == ticketTypeID);
                if (targetObj != null)
                {
                    context.TicketImagePointer.Remove(targetObj);
                    // The row is removed before the file, so a failed save leaves the image on
                    // disk; a failed file delete still leaves the row gone.
                    affectedRows = context.SaveChanges();
                    if (System.IO.File.Exists(targetObj.ImageURL))
                    {
                        System.IO.File.Delete(targetObj.ImageURL);
                    }
                }
            }
            return affectedRows;
        }
    }
}
