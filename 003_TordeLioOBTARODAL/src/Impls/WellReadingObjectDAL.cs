/*
 * Stores and reads well readings (WellReading rows), where one reading is identified by WellID,
 * ReadingDate and ReadingNumber. CreateMany upserts a batch against that key, either from one
 * preloaded set of existing rows or, when syncing, by a query per reading, and it bulk-inserts on
 * restore. UpdateMany bulk-updates rows. GetMany first hands the request to ReadingFilters and
 * otherwise applies its own filters, joining through StopObject and Stop only when a route or stop
 * is requested. Each method uses its own short-lived mainEntities context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using System.Data.Entity;
using Newtonsoft.Json;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class WellReadingObjectDAL : IWell_WellReadingDAL
    {
        public void UpdateMany(IEnumerable<WellReading> objs)
        {
            DataUtils.BulkUpdate(objs, "WellReading");
        }

        /// <summary>
        /// Returns objs after a restore bulk insert, or after a save that changed rows. A save that
        /// changes nothing returns null.
        /// </summary>
        public IEnumerable<WellReading> CreateMany(IEnumerable<WellReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<WellReading> createEnt = null;
            using (var dbContext = new mainEntities())
            {
                if (!isFromRestore)
                {
                    List<WellReading> EquipReadings = new List<WellReading>();
                    if (!isFromSync)
                    {
                        // The preload uses the earliest reading's date and every well of the
                        // batch. First() throws on an empty list.
                        var beginEntity = objs.OrderBy(x => x.ReadingDate).First();
                        var beginDate = beginEntity.ReadingDate;
                        var eqIDs = objs.Select(x => x.WellID).Distinct().ToList();
                        // Rows from beginDate onward cover every ReadingDate in the batch, so the
                        // key match below can run in memory instead of as one query per reading.
                        EquipReadings = dbContext.WellReadings.AsNoTracking().Where(x => eqIDs.Contains(x.WellID) && x.ReadingDate.Value.CompareTo(beginDate.Value) >= 0).ToList();
                    }
                    foreach (var appEntry in objs)
                    {
                        // ColorCodeDict is stored as JSON in ColorCodeBlob before saving. The
                        // restore branch inserts objs without this step.
                        appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);
                        WellReading existingRecord = null;

                        if (!isFromSync)
                        {
                            existingRecord = EquipReadings.FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate && x.ReadingNumber == appEntry.ReadingNumber
                                && x.WellID == appEntry.WellID);
                        }
                        else
                        {
                            // A sync batch skips the preload and looks up each reading's key with
                            // its own query.
                            existingRecord = dbContext.WellReadings.AsNoTracking().Where(x => x.ReadingDate == appEntry.ReadingDate && x.ReadingNumber == appEntry.ReadingNumber
                                && x.WellID == appEntry.WellID).FirstOrDefault();
                        }

                        if (existingRecord != null)
                        {
                            // Taking the stored PK turns appEntry into an update of that row, with
                            // every column of appEntry written.
                            appEntry.PK = existingRecord.PK;
                            // A later reading with the same key replaces the one attached before it.
                            var tracked = dbContext.WellReadings.Local.FirstOrDefault(x => x.PK == existingRecord.PK);
                            if (tracked != null)
                            {
                                dbContext.Entry(tracked).State = EntityState.Detached;
                            }
                            dbContext.Entry(appEntry).State = EntityState.Modified;
                        }
                        else
                        {
                            dbContext.Entry(appEntry).State = EntityState.Added;
                            dbContext.WellReadings.Add(appEntry);
                        }
                    }
                    if (dbContext.SaveChanges() > 0)
                    {
                        createEnt = objs;
                    }
                }
                else
                {
                    // Restore skips both the key lookup and the JSON step, then returns objs.
                    DataUtils.BulkInsert(objs, "WellReading");
                    createEnt = objs;
                }
            }
            return createEnt;
        }

        public WellReading Create(WellReading curObj)
        {
            WellReading createEnt = null;
            using (var dbContext = new mainEntities())
            {
                dbContext.WellReadings.Add(curObj);
                var result = dbContext.SaveChanges();

                // curObj is returned only when SaveChanges wrote a row, and null otherwise.
                if (result > 0)
                {
                    createEnt = curObj;
                }
            }
            return createEnt;
        }

        public IEnumerable<WellReading> GetAll()
        {
            IEnumerable<WellReading> getAllEnt = null;
            using (var dbcontext = new mainEntities())
            {
                // An empty table yields null rather than an empty list.
                if (dbcontext.WellReadings.Count() > 0)
                {
                    getAllEnt = dbcontext.WellReadings.Distinct().ToList();
                }
            }
            return getAllEnt;
        }

        public WellReading GetEntityFromDB(WellReading objs)
        {
            WellReading exsEntity = null;
            using (var dbcontext = new mainEntities())
            {
                // Looks up by PK only and gives null when no row has it.
                exsEntity = dbcontext.WellReadings.FirstOrDefault(x => x.PK == objs.PK);
            }
            return exsEntity;
        }

        public bool Delete(WellReading obj)
        {
            using (var dbContext = new mainEntities())
            {
                // Matches on WellID, ReadingDate and ReadingNumber, not on PK. The method returns
                // true whether or not a row was found.
                var existingRec = dbContext.WellReadings.FirstOrDefault(x => x.WellID == obj.WellID && x.ReadingDate == obj.ReadingDate && x.ReadingNumber == obj.ReadingNumber);
                if (existingRec != null)
                {
                    dbContext.WellReadings.Remove(existingRec);
                    dbContext.SaveChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Without a mode, a list of wells (StopObjectIDs) or one well (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the well, the ReadingDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<WellReading> GetMany(RequestContext rctx)
        {
            // A non-null result means ReadingFilters answered the request itself, and the filters
            // below are skipped.
            var coreReadings = ReadingFilters.CoreReadings<WellReading>(rctx, "WellReading", "Well", "WellID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // fromDate and toDate bound ReadingDate as a half-open range, from inclusive to
            // exclusive.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                var query = dbContext.WellReadings.Where(x => (rctx.StopObjectID == null || x.WellID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                // The joins run only when a route or stop is requested. They link a well to its
                // StopObject, limited to the FETWELLMASTER type, and that StopObject to its Stop,
                // where RouteID and StopID are compared.
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    query = from x in query
                            join so in dbContext.StopObject on x.WellID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETWELLMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // ToList runs the query while the context is still open.
                return query.Distinct().ToList();
            }
        }
    }
}
