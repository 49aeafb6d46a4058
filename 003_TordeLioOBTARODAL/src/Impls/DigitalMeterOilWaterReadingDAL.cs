/*
 * Stores and reads oil and water readings of digital meters, and each method uses a short-lived
 * Entity Framework context of its own. The write path in CreateMany depends on two flags. A
 * restore bulk-inserts the batch untouched. A sync queries the database once per reading. Any
 * other batch prefetches stored rows for its meters from the earliest reading date and matches in
 * memory. Each reading is identified by DigitalMeterID, ReadingDate and ReadingNumber, both when
 * upserting and when deleting. GetMany first tries ReadingFilters.CoreReadings and otherwise
 * filters by meter, date range, sync flag and, through StopObject and Stop joins, by route or
 * stop.
 */
using Newtonsoft.Json;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    /// <summary>
    /// Stateless: every call creates its own mainEntities context, so nothing is cached between
    /// calls.
    /// </summary>
    public class DigitalMeterOilWaterReadingDAL : IMeter_DigitalMeterOilWaterReadingDAL
    {

        /// <summary>
        /// Since there are too many digitalMeterOilWaterReadings, so we use BulkUpdate instead of updating directly in db
        /// </summary>
        public void UpdateMany(IEnumerable<DigitalMeterOilWaterReading> objs)
        {
            // The batch goes to DataUtils untouched; ColorCodeBlob is not rebuilt from
            // ColorCodeDict on this path.
            DataUtils.BulkUpdate(objs, "DigitalMeterOilWaterReading");
        }


        /// <summary>
        /// Upserts the batch and returns the input sequence itself when SaveChanges affects one or
        /// more rows, null when it affects none, and the input without any check after a restore
        /// bulk insert.
        /// </summary>
        public IEnumerable<DigitalMeterOilWaterReading> CreateMany(IEnumerable<DigitalMeterOilWaterReading> objs
            , bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<DigitalMeterOilWaterReading> results = null;
            using (mainEntities ctx = new mainEntities())
            {
                // Restore batches bypass matching and ColorCodeBlob serialization and end in the
                // bulk insert further down.
                if (!isFromRestore)
                {
                    List<DigitalMeterOilWaterReading> dbEntries = new List<DigitalMeterOilWaterReading>();
                    if(!isFromSync)
                    {
                        // The earliest reading's date and the batch's meters drive the prefetch; an
                        // empty input throws here.
                        var firstObj = objs.OrderBy(x => x.ReadingDate).First();
                        DateTime beginDate = firstObj.ReadingDate;
                        // Example: meters 3, 8 and 3 reduce to [3, 8]; if the earliest reading is
                        // at time T, stored rows of meters 3 and 8 dated T or later are loaded,
                        // which includes every possible match for the batch.
                        var meterIDs = objs.Select(x => x.DigitalMeterID).Distinct().ToList();
                        // One query loads every stored reading of those meters from the earliest
                        // date on, so matching below runs in memory instead of once per reading.
                        dbEntries = ctx.DigitalMeterOilWaterReading.AsNoTracking().Where(x => meterIDs.Contains(x.DigitalMeterID) && x.ReadingDate.CompareTo(beginDate) >= 0).ToList();
                    }
                    foreach (DigitalMeterOilWaterReading appEntry in objs)
                    {
                        DigitalMeterOilWaterReading dbEntry = null;
                        // ColorCodeDict is serialized into ColorCodeBlob before the entry is
                        // attached, so the stored row carries the JSON form whether it is inserted
                        // or updated.
                        appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);
                        if (!isFromSync)
                        {
                            // All three of meter, ReadingDate and ReadingNumber must be equal for
                            // a match; among several matches the first is used.
                            dbEntry = dbEntries.FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate && 
                            x.ReadingNumber.Equals(appEntry.ReadingNumber) && 
                            x.DigitalMeterID==appEntry.DigitalMeterID);
                        } else
                        {
                            // With no prefetch in sync mode, each reading costs its own untracked
                            // query, but matches are not limited to any date.
                            dbEntry = ctx.DigitalMeterOilWaterReading.AsNoTracking().FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate &&
                           x.ReadingNumber.Equals(appEntry.ReadingNumber) &&
                           x.DigitalMeterID == appEntry.DigitalMeterID);
                        }
                        if (dbEntry != null)
                        {
                            // Taking over the stored PK turns the entry into an update of that
                            // row; in the Modified state EF writes all of appEntry's columns.
                            appEntry.PK = dbEntry.PK;
                            // A later reading with the same key replaces the one attached before it.
                            var tracked = ctx.DigitalMeterOilWaterReading.Local.FirstOrDefault(x => x.PK == dbEntry.PK);
                            if (tracked != null)
                            {
                                // A second instance with the same key cannot be attached while the
                                // first is tracked; detaching it first keeps the Modified
                                // assignment from throwing.
                                ctx.Entry(tracked).State = System.Data.Entity.EntityState.Detached;
                            }
                            ctx.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                        } else
                        {
                            // Readings without a stored match become inserts; two new readings
                            // sharing a key in one batch both become separate rows.
                            ctx.Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                            ctx.DigitalMeterOilWaterReading.Add(appEntry);
                        }
                    }

                    // One SaveChanges sends every insert and update in a single transaction, so a
                    // failure on any reading rolls back the whole batch.
                    int recordsAffected = ctx.SaveChanges();
                    if (recordsAffected > 0)
                    {
                        results = objs;
                    }
                    return results;
                }

                // The readings reach BulkInsert as given, with ColorCodeBlob holding whatever the
                // caller put there.
                DataUtils.BulkInsert<DigitalMeterOilWaterReading>(objs, "DigitalMeterOilWaterReading");
                results = objs;
            }
            return results;

        }



        public DigitalMeterOilWaterReading Create(DigitalMeterOilWaterReading curObj)
        {
            DigitalMeterOilWaterReading result = null;
            using (mainEntities ctx = new mainEntities())
            {
                // Turning validation on makes SaveChanges check the entity against its validation
                // rules and throw before the insert when they fail.
                ctx.Configuration.ValidateOnSaveEnabled = true;
                ctx.DigitalMeterOilWaterReading.Add(curObj);
                ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                // The same instance comes back when the insert wrote a row, otherwise null.
                int recordsAffected = ctx.SaveChanges();
                if (recordsAffected > 0)
                {
                    result = curObj;
                }//end if
            }
            return result;
        }



        public IEnumerable<DigitalMeterOilWaterReading> GetAll()
        {
            IEnumerable<DigitalMeterOilWaterReading> results = null;
            using (mainEntities ctx = new mainEntities())
            {
                // Counting first means an empty table yields null, not an empty list, and a
                // non-empty table needs two queries.
                if (ctx.DigitalMeterOilWaterReading.Count() > 0)
                {
                    results = ctx.DigitalMeterOilWaterReading.Distinct().ToList();

                }//end if
            }
            return results;
        }

        public DigitalMeterOilWaterReading GetEntityFromDB(DigitalMeterOilWaterReading objs)
        {
            DigitalMeterOilWaterReading result = null;
            using (mainEntities ctx = new mainEntities())
            {
                // Only the PK of the argument is used; the returned entity is detached once the
                // context is disposed, and null means no row with that key.
                result = ctx.DigitalMeterOilWaterReading.FirstOrDefault(x => x.PK == objs.PK);
            }
            return result;
        }


        public bool Delete(DigitalMeterOilWaterReading obj)
        {
            using (mainEntities ctx = new mainEntities())
            {
                // The first row with equal meter, ReadingDate and ReadingNumber is removed; other
                // duplicates are left in place.
                var existing = ctx.DigitalMeterOilWaterReading
                     .FirstOrDefault(x => x.DigitalMeterID == obj.DigitalMeterID
                     && x.ReadingDate == obj.ReadingDate &&
                     x.ReadingNumber == obj.ReadingNumber);
                if (existing != null)
                {
                    ctx.DigitalMeterOilWaterReading.Remove(existing);
                    ctx.SaveChanges();
                }//end if
            }
            // The result is true regardless of whether anything was deleted.
            return true;
        }

        /// <summary>
        /// Without a mode, a list of meters (StopObjectIDs) or one meter (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the meter, the ReadingDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<DigitalMeterOilWaterReading> GetMany(RequestContext rctx)
        {
            // Non-null means a modeless request already answered by the shared queries; null falls
            // through to the filtered query.
            var coreReadings = ReadingFilters.CoreReadings<DigitalMeterOilWaterReading>(rctx, "DigitalMeterOilWaterReading", "Meter", "DigitalMeterID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // Null bounds leave that side open; the upper bound is exclusive, as the < comparison
            // below shows.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                // Every filter is written as "null or equal", so unset request fields drop out of
                // the query without separate branches.
                var query = dbContext.DigitalMeterOilWaterReading.Where(x => (rctx.StopObjectID == null || x.DigitalMeterID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    // Inner joins keep only readings whose meter is a FETMETERMASTER StopObject on
                    // some Stop, so a route or stop filter also drops meters not attached to a
                    // stop; the long? cast matches the nullable StopObjectID.
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.DigitalMeterID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETMETERMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // Distinct drops repeats from a meter joined to several StopObject rows; ToList
                // executes inside the using block, while the context is still open.
                return query.Distinct().ToList();
            }
        }
    }
}
