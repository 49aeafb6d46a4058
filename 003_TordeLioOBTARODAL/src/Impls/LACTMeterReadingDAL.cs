/*
 * Persists LACT meter readings, matched by meter, reading date and reading number. CreateMany has
 * three paths: a restore bulk-inserts through DataUtils, a sync looks up each reading in the
 * database one at a time, and a normal save loads the stored readings of the batch's meters once
 * and matches against that list in memory. On the last two paths, matches become updates and the
 * rest become inserts. GetMany either returns the shared ReadingFilters.CoreReadings result or
 * builds its own filtered query.
 */
using Newtonsoft.Json;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;
using System;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class LACTMeterReadingDAL : IMeter_LactMeterReadingDAL
    {
        public void UpdateMany(IEnumerable<LactMeterReading> objs)
        {
            // Bulk update of the LactMeterReading table goes through DataUtils, with no context or
            // change tracking here.
            DataUtils.BulkUpdate(objs, "LactMeterReading");
        }

        public IEnumerable<LactMeterReading> CreateMany(IEnumerable<LactMeterReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<LactMeterReading> retVal = null;
            using (mainEntities dbContext = new mainEntities())
            {
                if (!isFromRestore)
                {
                    List<LactMeterReading> appEntries = new List<LactMeterReading>();
                    if (!isFromSync)
                    {
                        // On this path objs must hold at least one reading, since First throws on
                        // an empty sequence. Loading from the earliest date onward, for only the
                        // batch's meters, fetches every stored row a batch entry could match in
                        // one query.
                        LactMeterReading firstObj = objs.OrderBy(x => x.ReadingDate).First();
                        DateTime beginDate = firstObj.ReadingDate;
                        var eqIDs = objs.Select(x => x.MeterID).Distinct().ToList();
                        appEntries = dbContext.LactMeterReading.AsNoTracking().Where(x => eqIDs.Contains(x.MeterID) && x.ReadingDate.CompareTo(beginDate) >= 0).ToList();
                    }

                    foreach (LactMeterReading appEntry in objs)
                    {
                        // The blob is refreshed from ColorCodeDict for every entry, whether it
                        // ends up updated or inserted.
                        appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);
                        LactMeterReading dbAppEntry = null;
                        if (!isFromSync)
                        {
                            dbAppEntry = appEntries.FirstOrDefault(x => (x.ReadingDate == appEntry.ReadingDate
                                                                        && x.ReadingNumber.Equals(appEntry.ReadingNumber)
                                                                        && x.MeterID == appEntry.MeterID));
                        }
                        else
                        {
                            // Sync skips the preload, so each entry costs its own database round
                            // trip.
                            dbAppEntry = dbContext.LactMeterReading.AsNoTracking().FirstOrDefault(x => (x.ReadingDate == appEntry.ReadingDate
                                                                        && x.ReadingNumber.Equals(appEntry.ReadingNumber)
                                                                        && x.MeterID == appEntry.MeterID));
                        }


                        if (dbAppEntry != null)
                        {
                            appEntry.PK = dbAppEntry.PK;
                            // A later reading with the same key replaces the one attached before it.
                            var tracked = dbContext.LactMeterReading.Local.FirstOrDefault(x => x.PK == dbAppEntry.PK);
                            // The context can't track two instances with one key, so an earlier
                            // batch entry holding this PK is detached before appEntry is attached.
                            if (tracked != null)
                            {
                                dbContext.Entry(tracked).State = System.Data.Entity.EntityState.Detached;
                            }
                            // Modified marks every column as changed, so the stored row takes all
                            // of appEntry's values.
                            dbContext.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            dbContext.Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                            dbContext.LactMeterReading.Add(appEntry);
                        }
                    }

                    if (dbContext.SaveChanges() > 0)
                    {
                        retVal = objs;
                    }
                }
                else
                {
                    // Restored readings are bulk-inserted with no matching, and objs is returned
                    // without checking what was written.
                    DataUtils.BulkInsert(objs, "LactMeterReading");
                    retVal = objs;
                }
            }

            return retVal;
        }

        public LactMeterReading Create(LactMeterReading curObj)
        {
            LactMeterReading createdMeterEntry = null;
            using (mainEntities dbContext = new mainEntities())
            {
                // With validation on save enabled, an entity that fails validation makes
                // SaveChanges throw instead of inserting.
                dbContext.Configuration.ValidateOnSaveEnabled = true;
                dbContext.LactMeterReading.Add(curObj);
                dbContext.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                if (dbContext.SaveChanges() > 0)
                {
                    createdMeterEntry = curObj;
                }
            }

            return createdMeterEntry;
        }


        public IEnumerable<LactMeterReading> GetAll()
        {
            IEnumerable<LactMeterReading> current = null;
            using (mainEntities dbContext = new mainEntities())
            {
                // Returns null, not an empty list, when the table is empty; the Count query is an
                // extra round trip before the load.
                if (dbContext.LactMeterReading.Count() > 0)
                {
                    current = dbContext.LactMeterReading.Distinct().ToList();
                }
            }
            return current;
        }

        public LactMeterReading GetEntityFromDB(LactMeterReading objs)
        {
            LactMeterReading retVal = null;
            using (mainEntities dbContext = new mainEntities())
            {
                // Looks up by PK only and returns null when no row has that key.
                retVal = dbContext.LactMeterReading.FirstOrDefault(x => x.PK == objs.PK);
            }

            return retVal;
        }

        public bool Delete(LactMeterReading obj)
        {
            using (mainEntities dbContext = new mainEntities())
            {
                // The row is found by meter, date and reading number rather than by PK, so the
                // caller's PK may be unset. True is returned whether or not a row was removed.
                LactMeterReading curObj = dbContext.LactMeterReading.FirstOrDefault(x => (x.MeterID == obj.MeterID
                                                                    && x.ReadingDate == obj.ReadingDate
                                                                    && x.ReadingNumber == obj.ReadingNumber));
                if(curObj != null)
                {
                    dbContext.LactMeterReading.Remove(curObj);
                    dbContext.SaveChanges();
                }
            }

            return true;
        }

        /// <summary>
        /// Without a mode, a list of meters (StopObjectIDs) or one meter (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the meter, the ReadingDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<LactMeterReading> GetMany(RequestContext rctx)
        {
            // A non-null result means CoreReadings handled the request, and it is returned
            // unchanged; null falls through to the filters below.
            var coreReadings = ReadingFilters.CoreReadings<LactMeterReading>(rctx, "LactMeterReading", "Meter", "MeterID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // The two dates form a half-open range: the comparisons below include fromDate and
            // exclude toDate.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                var query = dbContext.LactMeterReading.Where(x => (rctx.StopObjectID == null || x.MeterID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    // MeterID is cast to long? so both join keys have one type. Once a route or
                    // stop is given, readings whose meter has no FETMETERMASTER StopObject row
                    // with a matching Stop row drop out.
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.MeterID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETMETERMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // Distinct and ToList run inside the using block, so the results are loaded before
                // the context is disposed.
                return query.Distinct().ToList();
            }
        }
    }
}
