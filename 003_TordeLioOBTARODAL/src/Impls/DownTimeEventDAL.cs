/*
 * Stores and reads well downtime events, with each method opening and disposing its own Entity
 * Framework context. CreateMany adds every event when restoring; otherwise it looks up each event
 * by well, production date, event ID and event code to decide between insert and update, then
 * saves the batch at once. Delete works by primary key and reports 1 or -1. GetMany applies the
 * RequestContext filters directly to the event's own columns.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class DownTimeEventDAL : IWell_DownTimeEventDAL
    {
        /// <summary>
        /// Returns the input sequence when SaveChanges affects at least one row, null otherwise,
        /// including for an empty batch.
        /// </summary>
        public IEnumerable<DownTimeEvent> CreateMany(IEnumerable<DownTimeEvent> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<DownTimeEvent> results = null;
            using (mainEntities ctx = new mainEntities())
            {
                // ToList enumerates the input once into a list; restore mode adds every event
                // without any lookup.
                foreach (var curObj in objs.ToList())
                {
                    if (isFromRestore)
                    {
                        ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        ctx.DownTimeEvents.Add(curObj);
                    }
                    else
                    {
                        // WellID, ProductionDate, DownTimeEventID and DownTimeEventCode must all
                        // have values on curObj, because reading .Value of an empty nullable
                        // throws before the query is sent; each event costs its own untracked
                        // query.
                        var filteredData = ctx.DownTimeEvents.AsNoTracking().Where(x => x.WellID.Value.Equals(curObj.WellID.Value) &&
                            x.ProductionDate.Value.Equals(curObj.ProductionDate.Value) &&
                            x.DownTimeEventID.Value.Equals(curObj.DownTimeEventID.Value) && 
                            x.DownTimeEventCode.Value.Equals(curObj.DownTimeEventCode.Value)).AsQueryable();
                        if (filteredData.ToList().Count > 0)
                        {
                            // ToList and First each run the query; the first match's PK makes the
                            // Modified state update that row with every column of curObj.
                            curObj.PK = filteredData.First().PK;
                            ctx.Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                            ctx.DownTimeEvents.Add(curObj);
                        }
                    }
                }
                // Every queued insert and update is saved in one call and one transaction.
                int recordsAffected = ctx.SaveChanges();
                if (recordsAffected > 0)
                {
                    results = objs;
                }
            }
            return results;
        }


        public DownTimeEvent Create(DownTimeEvent obj)
        {
            DownTimeEvent elements = null;
            using (mainEntities ctx = new mainEntities())
            {
                // The event is inserted with the context's default validation setting; the same
                // instance comes back on success, null if no row was written.
                ctx.DownTimeEvents.Add(obj);
                int recordsAffected = ctx.SaveChanges();
                if (recordsAffected > 0)
                {
                    elements = obj;
                }
            }
            return elements;
        }




        public DownTimeEvent GetEntityFromDB(DownTimeEvent obj)
        {
            DownTimeEvent result = null;
            using (mainEntities ctx = new mainEntities())
            {
                // Matches on PK only; the result is detached after the context is disposed, and
                // null means no such row.
                result = ctx.DownTimeEvents.FirstOrDefault(x => x.PK == obj.PK);
            }
            return result;
        }


        public int Delete(DownTimeEvent obj)
        {
            using (mainEntities ctx = new mainEntities())
            {
                // Existence is checked by PK first; the caller's object is then attached and
                // removed, so its key decides which row is deleted.
                if (ctx.DownTimeEvents.Any(x => x.PK.Equals(obj.PK)))
                {
                    ctx.DownTimeEvents.Attach(obj);
                    ctx.DownTimeEvents.Remove(obj);
                    int recordsAffected = ctx.SaveChanges();
                    if (recordsAffected > 0)
                    {
                        // 1 means a row was deleted; -1 covers both a missing PK and a save that
                        // removed nothing.
                        return 1;
                    }//end if
                }//end if

            }
            return -1;
        }

        /// <summary>
        /// Downtime events carry their own route and stop, so every RequestContext filter applies
        /// to the event's columns, null meaning "don't filter": well (StopObjectID), stop, route,
        /// the ProductionDate day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<DownTimeEvent> GetMany(RequestContext rctx)
        {
            DateTime? fromDate, toDate;
            // These are the same date-range and sync helpers the meter readings use; an unset
            // bound does not filter, and toDate is exclusive.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (mainEntities ctx = new mainEntities())
            {
                // WellID is compared with StopObjectID, and ToList runs the query before the
                // context is disposed.
                return ctx.DownTimeEvents.Where(x => (rctx.StopObjectID == null || x.WellID == rctx.StopObjectID)
                                                && (rctx.StopID == null || x.StopID == rctx.StopID)
                                                && (rctx.RouteID == null || x.RouteID == rctx.RouteID)
                                                && (fromDate == null || x.ProductionDate >= fromDate)
                                                && (toDate == null || x.ProductionDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync)).Distinct().ToList();
            }
        }

    }

}
