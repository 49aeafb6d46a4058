/*
 * Stores and reads ObjectImagePointer rows, which link a stop object, with its route, stop and
 * type, to an image path in ImageURL. Create keeps one pointer per StopObjectID by removing any
 * existing pointer before adding the new one. CreateMany adds or updates pointers in sync batches
 * and inserts them with absolute image paths on restore. Get and GetMany read pointers, and Delete
 * removes a pointer row together with its image file. Each method works in its own mainEntities
 * context.
 */
namespace TordeLio.OBTARO.DAL.Impls
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.Model.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Diagnostics;
    using TordeLio.OBTARO.Common.Utils;
    public class ObjectImagePointerDAL : IObjectImagePointerDAL
    {
        public ObjectImagePointer Create(ObjectImagePointer curObj)
        {
            ObjectImagePointer objInserted = null;
            using (mainEntities context = new mainEntities())
            {
                // Loads all pointers for the stop object just to test whether any exist.
                if (context.ObjectImagePointer.Where(x => x.StopObjectID.Value == curObj.StopObjectID.Value).ToList().Count <= 0)
                {
                    context.ObjectImagePointer.Add(curObj);
                }
                else
                {
                    // The old pointer is deleted and saved before the new one is added. The
                    // removal is therefore committed even if the later save fails.
                    ObjectImagePointer objectIamgePointer = context.ObjectImagePointer.First(a => a.StopObjectID.Value == curObj.StopObjectID.Value);
                    if (objectIamgePointer != null)
                    {
                        context.ObjectImagePointer.Attach(objectIamgePointer);
                        context.Entry(objectIamgePointer).State = System.Data.Entity.EntityState.Deleted;
                        context.ObjectImagePointer.Remove(objectIamgePointer);
                        context.SaveChanges();
                        context.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        context.ObjectImagePointer.Add(curObj);
                        Logger.Log("Context changed", EventLogEntryType.Information);
                    }
                }
                // This second SaveChanges writes the insert. Returns curObj when at least one row
                // was written and null otherwise.
                int status = context.SaveChanges();
                if (status > 0)
                {
                    objInserted = curObj;
                }
            }
            Logger.Log("Ltarget --> " + objInserted.ToString(), EventLogEntryType.Information);
            return objInserted;
        }

        /// <summary>
        /// Restore inserts every pointer with an image path made absolute; sync updates pointers
        /// matched by route, stop, stop object and type. Other pointers are added.
        /// </summary>
        public IEnumerable<ObjectImagePointer> CreateMany(IEnumerable<ObjectImagePointer> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<ObjectImagePointer> objInserted = null;
            using (mainEntities context = new mainEntities())
            {
                if (!isFromRestore)
                {
                    // Outside sync mode no lookup happens, so every entry is added.
                    foreach (var appEntry in objs)
                    {
                        ObjectImagePointer ticketPointer = null;
                        if (isFromSync)
                        {
                            // The match is looked up in ObjectImagePointer and compares
                            // StopObjectType case-insensitively; its PK is then applied to the
                            // ObjectImagePointer entry.
                            ticketPointer = context.ObjectImagePointer.AsNoTracking().FirstOrDefault(x => x.RouteID == appEntry.RouteID && x.StopID == appEntry.StopID && x.StopObjectID == appEntry.StopObjectID && x.StopObjectType.ToLower().Equals(appEntry.StopObjectType.ToLower()));
                            if (ticketPointer != null)
                            {
                                appEntry.PK = ticketPointer.PK;
                                // Clearing ShouldSync on the matched entry stores the updated row
                                // with a null ShouldSync.
                                appEntry.ShouldSync = null;
                                context.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                            }

                        }
                        if (ticketPointer == null)
                        {
                            context.ObjectImagePointer.Add(appEntry);
                        }
                    }
                }
                else
                {
                    foreach (var curObj in objs)
                    {
                        // A relative name such as "a.png" becomes the executable's folder plus
                        // "Images/a.png". Path.Combine returns ImageURL unchanged if it is already
                        // absolute.
                        curObj.ImageURL = Path.Combine(ApplyUpdateUtil.GetPathForExe(), "Images", curObj.ImageURL);
                        context.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        context.ObjectImagePointer.Add(curObj);
                    }
                }
                int status = context.SaveChanges();
                if (status > 0)
                {
                    objInserted = objs;
                }
            }
            return objInserted;
        }

        public ObjectImagePointer Get(RequestContext reqCxt)
        {
            using (mainEntities context = new mainEntities())
            {
                // SingleOrDefault returns null when nothing matches and throws when several
                // pointers share the stop object.
                ObjectImagePointer target = context.ObjectImagePointer.Where(x => x.StopObjectID.Value.Equals(reqCxt.StopObjectID.Value)).SingleOrDefault();
                return target;
            }
        }

        /// <summary>
        /// RequestLevel "All" returns every pointer, unless a Sync, Count or NoSync mode asks for
        /// ShouldSync. Otherwise the RequestContext filters apply, null meaning "don't filter":
        /// route, stop and stop object.
        /// </summary>
        public IEnumerable<ObjectImagePointer> GetMany(RequestContext rctx)
        {
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            // Computed before the query, so the flag reaches Entity Framework as a constant.
            bool all = shouldSync == null && rctx.RequestLevel == "All";
            using (mainEntities context = new mainEntities())
            {
                return context.ObjectImagePointer.Where(x => all || ((rctx.RouteID == null || x.RouteID == rctx.RouteID)
                                                    && (rctx.StopID == null || x.StopID == rctx.StopID)
                                                    && (rctx.StopObjectID == null || x.StopObjectID == rctx.StopObjectID)
                                                    && (shouldSync == null || x.ShouldSync == shouldSync))).Distinct().ToList();
            }
        }


        /// <summary>
        /// Returns the SaveChanges count, or 0 when no pointer has this stop object.
        /// </summary>
        public long Delete(long stopObjectID)
        {
            long status = 0;
            using (mainEntities context = new mainEntities())
            {
                ObjectImagePointer entryToRemove = context.ObjectImagePointer.SingleOrDefault(l => l.StopObjectID.Value == stopObjectID);
                if (entryToRemove != null)
                {
                    context.ObjectImagePointer.Remove(entryToRemove);
                    status = context.SaveChanges();
                    // The file is removed only after the row is saved as deleted, and only if it
                    // exists at the stored path.
                    if (File.Exists(entryToRemove.ImageURL))
                        File.Delete(entryToRemove.ImageURL);
                }
            }
            return status;
        }
    }
}
