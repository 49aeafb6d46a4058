/*
 * Reads and writes gas readings of digital meters through an Entity Framework context that each
 * method opens and disposes itself, so no tracked state outlives a call. CreateMany upserts a
 * batch keyed by meter, ReadingDate and ReadingNumber. Restore batches go straight to a bulk
 * insert, sync batches look up each reading on its own, and other batches are matched against one
 * prefetched set. UpdateMany hands rows to DataUtils by table name, and Delete matches on the same
 * three-part key. GetMany lets ReadingFilters.CoreReadings answer modeless requests, then builds a
 * filtered query that can join through the meter's StopObject and Stop rows.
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
    /// Has no fields; every method builds and disposes its own mainEntities context.
    /// </summary>
    public class DigitalMeterGasReadingDAL : IMeter_DigitalMeterGasReadingDAL
    {

        /// <summary>
        /// Since there are too many digitalMeterGasReadings, so we use BulkUpdate instead of updating directly in db
        /// </summary>
        public void UpdateMany(IEnumerable<DigitalMeterGasReading> objs)
        {
            // Rows go to DataUtils exactly as given; unlike CreateMany, nothing here serializes
            // ColorCodeDict into ColorCodeBlob first.
            DataUtils.BulkUpdate(objs, "DigitalMeterGasReading");
        }


        /// <summary>
        /// Returns the same sequence that was passed in when SaveChanges reports at least one
        /// affected row, and null when it reports none. After a restore bulk insert it returns the
        /// input unchecked. In sync mode an empty batch saves nothing and returns null.
        /// </summary>
        public IEnumerable<DigitalMeterGasReading> CreateMany(IEnumerable<DigitalMeterGasReading> objs
            , bool isFromRestore = false, bool isFromSync =false)
        {
            IEnumerable<DigitalMeterGasReading> results = null;
            using (mainEntities ctx = new mainEntities())
            {
                // Restore batches skip matching and ColorCodeBlob serialization and fall through
                // to the bulk insert below.
                if (!isFromRestore)
                {
                    List<DigitalMeterGasReading> dbEntries = new List<DigitalMeterGasReading>();
                    if(!isFromSync)
                    {
                        // The earliest reading's date and the batch's meters are used to prefetch; an
                        // empty input throws here.
                        var firstObj = objs.OrderBy(x => x.ReadingDate).First();
                        DateTime beginDate = firstObj.ReadingDate;
                        // Example: readings of meters 5, 5 and 9 give meterIDs [5, 9]; with
                        // earliest ReadingDate T, the prefetch loads stored rows of meters 5 and 9
                        // at or after T, which covers every row a batch reading could match.
                        var meterIDs = objs.Select(x => x.DigitalMeterID).Distinct().ToList();
                        // One query loads every stored reading of those meters from the earliest
                        // date on, so matching below runs in memory instead of once per reading.
                        dbEntries = ctx.DigitalMeterGasReading.AsNoTracking().Where(x => meterIDs.Contains(x.DigitalMeterID) && x.ReadingDate.CompareTo(beginDate) >= 0).ToList();
                    }
                    foreach (DigitalMeterGasReading appEntry in objs)
                    {
                        DigitalMeterGasReading dbEntry = null;
                        // The dictionary is stored as JSON in ColorCodeBlob before the entry is
                        // attached, so both inserts and updates write the serialized form.
                        appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);
                        if (!isFromSync)
                        {
                            // A stored row matches only when meter, ReadingDate and ReadingNumber
                            // are all equal; if several match, the first one found wins.
                            dbEntry = dbEntries.FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate && 
                            x.ReadingNumber.Equals(appEntry.ReadingNumber) && 
                            x.DigitalMeterID==appEntry.DigitalMeterID);
                        } else
                        {
                            // Sync batches skip the prefetch and run one untracked query per
                            // reading, so matches are found at any date.
                            dbEntry = ctx.DigitalMeterGasReading.AsNoTracking().FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate &&
                           x.ReadingNumber.Equals(appEntry.ReadingNumber) &&
                           x.DigitalMeterID == appEntry.DigitalMeterID);
                        }
                        if (dbEntry != null)
                        {
                            // Copying the stored key makes the Modified state below update that
                            // row instead of inserting; EF then writes every column of appEntry,
                            // not only changed ones.
                            appEntry.PK = dbEntry.PK;
                            // A later reading with the same key replaces the one attached before it.
                            var tracked = ctx.DigitalMeterGasReading.Local.FirstOrDefault(x => x.PK == dbEntry.PK);
                            if (tracked != null)
                            {
                                // EF cannot track two instances with one key, so without detaching
                                // the earlier instance, marking appEntry Modified would throw.
                                ctx.Entry(tracked).State = System.Data.Entity.EntityState.Detached;
                            }
                            ctx.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                        } else
                        {
                            // A reading with no stored match is inserted; two new readings with
                            // the same key in one batch are both added as separate rows.
                            ctx.Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                            ctx.DigitalMeterGasReading.Add(appEntry);
                        }
                    }

                    // All inserts and updates go out in one SaveChanges call, which EF runs in a
                    // single transaction, so if any row fails, none is saved.
                    int recordsAffected = ctx.SaveChanges();
                    if (recordsAffected > 0)
                    {
                        results = objs;
                    }
                    return results;
                }

                // BulkInsert gets the readings unchanged, so ColorCodeBlob keeps whatever value
                // the caller set.
                DataUtils.BulkInsert<DigitalMeterGasReading>(objs, "DigitalMeterGasReading");
                results = objs;
            }
            return results;

        }



        public DigitalMeterGasReading Create(DigitalMeterGasReading curObj)
        {
            DigitalMeterGasReading result = null;
            using (mainEntities ctx = new mainEntities())
            {
                // With validation on, SaveChanges checks the entity's validation rules and throws
                // before inserting if any fail.
                ctx.Configuration.ValidateOnSaveEnabled = true;
                ctx.DigitalMeterGasReading.Add(curObj);
                ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                // Returns the caller's instance after a successful insert and null if no row was
                // written.
                int recordsAffected = ctx.SaveChanges();
                if (recordsAffected > 0)
                {
                    result = curObj;
                }//end if
            }
            return result;
        }



        public IEnumerable<DigitalMeterGasReading> GetAll()
        {
            IEnumerable<DigitalMeterGasReading> results = null;
            using (mainEntities ctx = new mainEntities())
            {
                // The Count query runs first, so an empty table gives null rather than an empty
                // list, and a non-empty one costs two round trips.
                if (ctx.DigitalMeterGasReading.Count() > 0)
                {
                    results = ctx.DigitalMeterGasReading.Distinct().ToList();

                }//end if
            }
            return results;
        }

        public DigitalMeterGasReading GetEntityFromDB(DigitalMeterGasReading objs)
        {
            DigitalMeterGasReading result = null;
            using (mainEntities ctx = new mainEntities())
            {
                // Looks up the row by the argument's PK alone; the context is disposed before
                // return, so the result is detached, and null means no row has that key.
                result = ctx.DigitalMeterGasReading.FirstOrDefault(x => x.PK == objs.PK);
            }
            return result;
        }


        public bool Delete(DigitalMeterGasReading obj)
        {
            using (mainEntities ctx = new mainEntities())
            {
                // Only the first row matching meter, ReadingDate and ReadingNumber is removed; any
                // further duplicates stay.
                var existing = ctx.DigitalMeterGasReading
                     .FirstOrDefault(x => x.DigitalMeterID == obj.DigitalMeterID
                     && x.ReadingDate == obj.ReadingDate &&
                     x.ReadingNumber == obj.ReadingNumber);
                if (existing != null)
                {
                    ctx.DigitalMeterGasReading.Remove(existing);
                    ctx.SaveChanges();
                }//end if
            }
            // Returns true whether or not a row was found and removed.
            return true;
        }

        /// <summary>
        /// Without a mode, a list of meters (StopObjectIDs) or one meter (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the meter, the ReadingDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<DigitalMeterGasReading> GetMany(RequestContext rctx)
        {
            // A non-null result means the request had no mode and was answered by the shared
            // queries; null means the filtered query below must run.
            var coreReadings = ReadingFilters.CoreReadings<DigitalMeterGasReading>(rctx, "DigitalMeterGasReading", "Meter", "DigitalMeterID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // Either bound may stay null and then does not filter; toDate is exclusive, compared
            // with < below.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                // Each condition has the form "filter is null or column matches", so one query
                // shape serves every combination of filters.
                var query = dbContext.DigitalMeterGasReading.Where(x => (rctx.StopObjectID == null || x.DigitalMeterID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    // The inner joins drop readings whose meter has no FETMETERMASTER StopObject
                    // on a Stop, so a route or stop filter also excludes unattached meters; the
                    // cast lets DigitalMeterID be compared with the nullable StopObjectID.
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.DigitalMeterID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETMETERMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // Distinct removes repeats that the joins produce when one meter links to several
                // StopObject rows, and ToList runs the query before the context is disposed.
                return query.Distinct().ToList();
            }
        }
    }
}
