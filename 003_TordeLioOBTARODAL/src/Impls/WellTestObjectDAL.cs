/*
 * Stores and reads WellTest readings, mostly through a mainEntities context created and disposed
 * within each method, with bulk paths handed to DataUtils by table name. Batch creation is an
 * upsert that matches stored rows on RecordDate, WellTestID and WellID. Normal calls preload the
 * candidates in one query, sync calls query once per reading, and restores skip matching entirely.
 * Single-row delete and lookup work by PK, and the previous-ticket lookup finds the latest earlier
 * reading of a well. GetMany either defers to the shared ReadingFilters queries or builds its own
 * filtered query.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class WellTestObjectDAL : TordeLio.OBTARO.DAL.Interfaces.IWell_WellTestReadingDAL
    {
        /// <summary>
        /// Hands the whole batch to DataUtils.BulkUpdate for the WellTest table, with no context or
        /// change tracking here.
        /// </summary>
        public void UpdateMany(IEnumerable<WellTest> objs)
        {
            DataUtils.BulkUpdate(objs, "WellTest");
        }

        /// <summary>
        /// Returns objs after a save that affected rows and null when the save affected none; the
        /// restore path returns objs unconditionally.
        /// </summary>
        public IEnumerable<WellTest> CreateMany(IEnumerable<WellTest> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<WellTest> retObjs = null;
            using (mainEntities context = new mainEntities())
            {
                if(!isFromRestore)
                {
                    List<WellTest> existObjs = new List<WellTest>();
                    if (!isFromSync)
                    {
                        // An empty objs makes First throw here. The well and date come from the
                        // earliest reading only, so the preload holds that well's rows from that
                        // RecordDate on. For readings of well 7 on day 3 and day 1, rows of well 7
                        // from day 1 onward are loaded, and a reading of another well finds no
                        // candidate and is added.
                        var firstObj = objs.OrderBy(x => x.RecordDate).First();
                        var ticketDate = firstObj.RecordDate;
                        var wellID = firstObj.WellID;
                        existObjs = context.WellTest.AsNoTracking()
                                        .Where(x => (x.WellID.Value.Equals(wellID.Value))
                                            && x.RecordDate.Value.CompareTo(ticketDate.Value) >= 0).ToList();
                    }

                    foreach (WellTest curObj in objs)
                    {
                        // Each reading's dictionary is stored as JSON in ColorCodeBlob before the
                        // save, which the restore path does not do.
                        curObj.ColorCodeBlob = Newtonsoft.Json.JsonConvert.SerializeObject(curObj.ColorCodeDict);
                        WellTest existObj = null;
                        if (!isFromSync)
                        {                            
                            // Matching uses exact equality, so a RecordDate that differs only in
                            // time of day counts as a new reading.
                            existObj = existObjs.FirstOrDefault(x=>
                                                                x.RecordDate == curObj.RecordDate
                                                                && x.WellTestID == curObj.WellTestID
                                                                && x.WellID == curObj.WellID);
                        }
                        else
                        {
                            // Sync calls query the database once per reading instead of relying on
                            // a preload.
                            existObj = context.WellTest.AsNoTracking().FirstOrDefault(x =>
                                                               x.RecordDate == curObj.RecordDate
                                                               && x.WellTestID == curObj.WellTestID
                                                               && x.WellID == curObj.WellID);
                        }
                        
                        if(existObj != null)
                        {
                            // The stored PK turns curObj into a full update of that row, and the
                            // no-tracking reads keep the context free of another instance with
                            // this key.
                            curObj.PK = existObj.PK;
                            
                            context.Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            context.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                            context.WellTest.Add(curObj);
                        }
                    }

                    if (context.SaveChanges() > 0)
                    {
                        retObjs = objs;
                    }
                }
                else
                {
                    // Restores insert everything in bulk without looking for existing rows.
                    DataUtils.BulkInsert(objs, "WellTest");
                    retObjs = objs;
                }
            }

            return retObjs;
        }

        public WellTest Create(WellTest curObj)
        {
            WellTest retObj = null;
            using (mainEntities context = new mainEntities())
            {                
                context.WellTest.Add(curObj);

                // Null is returned when nothing was saved.
                if (context.SaveChanges() > 0)
                {
                    retObj = curObj;
                }
            }

            return retObj;
        }

        public int Delete(WellTest obj)
        {        
            using (mainEntities context = new mainEntities())
            {
                // The existence check by PK runs first, and the caller's instance is then attached
                // and removed, so only its PK needs to match. The method returns 1 on a removal
                // and -1 when the PK is unknown or nothing was saved.
                if (context.WellTest.Any(x => x.PK.Equals(obj.PK)))
                {
                    context.WellTest.Attach(obj);
                    context.WellTest.Remove(obj);
        
                    if (context.SaveChanges() > 0)
                    {
                        return 1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Re-reads the stored row with obj's PK, or returns null when none exists.
        /// </summary>
        public WellTest GetEntityFromDB(WellTest obj)
        {
            WellTest retObj = null;
            using (mainEntities context = new mainEntities())
            {
                retObj = context.WellTest.FirstOrDefault(x => x.PK == obj.PK);
            }

            return retObj;
        }

        public WellTest GetPreviousTicket(long wellID, DateTime ticketDate)
        {
            WellTest prevTicket = null;
            using (mainEntities context = new mainEntities())
            {
                // TruncateTime compares calendar days, so a non-deleted reading later on the same
                // day as ticketDate still qualifies. The newest RecordDate wins, and equal
                // RecordDates are ordered by newest CreatedOn. Count and First each run the query,
                // and null is returned when no reading qualifies.
                var nearTickets = context.WellTest.Where(x => x.WellID == wellID
                                                            && x.IsDeleted.Value.Equals(0)
                                                            && DbFunctions.TruncateTime(x.RecordDate.Value) <= 
                                                                        DbFunctions.TruncateTime(ticketDate))
                                            .OrderByDescending(z => z.RecordDate.Value)
                                            .ThenByDescending(y => y.CreatedOn.Value)
                                            .Take(1);
                if (nearTickets != null 
                    && nearTickets.Count() > 0)
                {            
                    return nearTickets.First();
                }
            }

            return prevTicket;
        }

        /// <summary>
        /// Without a mode, a list of wells (StopObjectIDs) or one well (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the well, the RecordDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<WellTest> GetMany(RequestContext rctx)
        {
            // A non-null result means the request had no mode and was answered by the shared
            // query.
            var coreReadings = ReadingFilters.CoreReadings<WellTest>(rctx, "WellTest", "Well", "WellID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                // Each null filter reduces to a true condition, and toDate is exclusive, so a
                // reading exactly at toDate is left out.
                var query = dbContext.WellTest.Where(x => (rctx.StopObjectID == null || x.WellID == rctx.StopObjectID)
                                                && (fromDate == null || x.RecordDate >= fromDate)
                                                && (toDate == null || x.RecordDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    // The joins run only when a route or stop is given. The type check keeps
                    // StopObject links of well type, and a well linked to several matching stops
                    // yields one row per link.
                    query = from x in query
                            join so in dbContext.StopObject on x.WellID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETWELLMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // Distinct removes the repeated rows from the joins, and ToList reads them before
                // the context is disposed.
                return query.Distinct().ToList();
            }
        }
    }
}
