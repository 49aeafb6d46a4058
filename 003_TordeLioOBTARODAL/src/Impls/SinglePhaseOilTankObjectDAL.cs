/*
 * Reads and writes single-phase oil tank reading rows through Entity Framework. Every method
 * except UpdateMany opens and disposes its own mainEntities context. Upsert and delete find a
 * reading by TankID, ReadingDate and ReadingNumber, while GetEntityFromDB uses PK. CreateMany
 * upserts a batch in one SaveChanges, or bulk-inserts it on restore. GetMany tries the shared
 * ReadingFilters queries first and builds its own filtered query only when those return null.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class SinglePhaseOilTankObjectDAL : ITank_SinglePhaseOilTankReadingDAL
    {
        /// <summary>
        /// Passes the batch to DataUtils.BulkUpdate by table name, with no key matching and no
        /// ColorCodeBlob serialization.
        /// </summary>
        public void UpdateMany(IEnumerable<DataEntities.SinglePhaseOilTankReading> objs)
        {
            DataUtils.BulkUpdate(objs, "SinglePhaseOilTankReading");
        }

        /// <summary>
        /// Returns the objs it was given when SaveChanges wrote at least one row, otherwise null;
        /// an empty batch with isFromSync saves nothing and so returns null.
        /// </summary>
        public IEnumerable<DataEntities.SinglePhaseOilTankReading> CreateMany(IEnumerable<DataEntities.SinglePhaseOilTankReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<DataEntities.SinglePhaseOilTankReading> retObj = null;
            using (var db = new mainEntities())
            {
                if (!isFromRestore)
                {
                    var queryList = new List<DataEntities.SinglePhaseOilTankReading>();
                    // Outside sync an empty batch makes First throw InvalidOperationException
                    // before any query. Example: entries for tanks 7 and 9 dated day 3 and day 5
                    // prefetch every stored row of those tanks dated day 3 or later, which covers
                    // every possible match because a match needs an equal date.
                    if (!isFromSync)
                    {
                        // The earliest reading date and the batch's tanks bound one prefetch, so each entry
                        // is matched in memory instead of by a query per entry.
                        var begin = objs.OrderBy(x => x.ReadingDate).First();
                        DateTime beginDate = begin.ReadingDate;
                        var eqIDs = objs.Select(x => x.TankID).Distinct().ToList();
                        queryList = db.SinglePhaseOilTankReading.AsNoTracking().Where(x => eqIDs.Contains(x.TankID) && x.ReadingDate.CompareTo(beginDate) >= 0).ToList();
                    }
                    foreach (var appEntry in objs)
                    {
                        DataEntities.SinglePhaseOilTankReading o = null;
                        // The dictionary is serialized for every entry, new or existing, so the
                        // stored blob follows ColorCodeDict.
                        appEntry.ColorCodeBlob = Newtonsoft.Json.JsonConvert.SerializeObject(appEntry.ColorCodeDict);
                        if (!isFromSync)
                        {
                            o = queryList.FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate && x.ReadingNumber == appEntry.ReadingNumber && x.TankID == appEntry.TankID);
                        }
                        else
                        {
                            // Sync entries are looked up with one query each and no date bound.
                            o = db.SinglePhaseOilTankReading.AsNoTracking().FirstOrDefault(x => x.ReadingDate == appEntry.ReadingDate && x.ReadingNumber == appEntry.ReadingNumber && x.TankID == appEntry.TankID);
                        }
                        if (o != null)
                        {
                            // The found row was read with AsNoTracking, so it is not attached; the
                            // incoming entry takes its PK and is saved in its place.
                            appEntry.PK = o.PK;
                            // A later reading with the same key replaces the one attached before it.
                            var tracked = db.SinglePhaseOilTankReading.Local.FirstOrDefault(x => x.PK == o.PK);
                            if (tracked != null)
                            {
                                db.Entry(tracked).State = System.Data.Entity.EntityState.Detached;
                            }
                            // Modified marks every property as changed, so all of appEntry's
                            // values overwrite the stored row.
                            db.Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                        }
                        else
                        {
                            // Setting Added already attaches the entry, and the Add that follows
                            // leaves it Added.
                            db.Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                            db.SinglePhaseOilTankReading.Add(appEntry);
                        }
                    }
                    // All inserts and updates go out in this single SaveChanges call.
                    if (db.SaveChanges() > 0)
                    {
                        retObj = objs;
                    }
                }
                else
                {
                    // Restore skips the key matching and the ColorCodeBlob serialization, and
                    // returns objs whatever BulkInsert did.
                    DataUtils.BulkInsert(objs, "SinglePhaseOilTankReading");
                    retObj = objs;
                }
            }

            return retObj;
        }

        public DataEntities.SinglePhaseOilTankReading Create(DataEntities.SinglePhaseOilTankReading curObj)
        {
            DataEntities.SinglePhaseOilTankReading retObj = null;
            using (var db = new mainEntities())
            {
                // With validation on, SaveChanges checks the entity first and throws instead of
                // writing when it fails.
                db.Configuration.ValidateOnSaveEnabled = true;

                db.SinglePhaseOilTankReading.Add(curObj);

                db.Entry(curObj).State = System.Data.Entity.EntityState.Added;

                // Returns curObj after a write, or null when SaveChanges reports zero rows.
                if (db.SaveChanges() > 0)
                {
                    retObj = curObj;
                }
            }

            return retObj;
        }

        public IEnumerable<DataEntities.SinglePhaseOilTankReading> GetAll()
        {
            IEnumerable<DataEntities.SinglePhaseOilTankReading> retObj = null;
            using (var db = new mainEntities())
            {
                // An empty table yields null rather than an empty list; the Count runs as its own
                // query before the read.
                if (db.SinglePhaseOilTankReading.Count() > 0)
                {
                    retObj = db.SinglePhaseOilTankReading.Distinct().ToList();
                }
            }

            return retObj;
        }

        public DataEntities.SinglePhaseOilTankReading GetEntityFromDB(DataEntities.SinglePhaseOilTankReading obj)
        {
            DataEntities.SinglePhaseOilTankReading result = null;
            using (var db = new mainEntities())
            {
                // Only PK is compared; null comes back when no row has that PK.
                result = db.SinglePhaseOilTankReading.FirstOrDefault(x => x.PK == obj.PK);
            }
            return result;
        }

        public bool Delete(DataEntities.SinglePhaseOilTankReading obj)
        {
            using (var db = new mainEntities())
            {
                // Matches by TankID, ReadingDate and ReadingNumber rather than PK and removes only
                // the first match; the method returns true whether or not a row was found.
                var deleteObj = db.SinglePhaseOilTankReading.FirstOrDefault(x => x.TankID == obj.TankID && x.ReadingDate == obj.ReadingDate && x.ReadingNumber == obj.ReadingNumber);
                if (deleteObj != null)
                {
                    db.SinglePhaseOilTankReading.Remove(deleteObj);
                    db.SaveChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Without a mode, a list of tanks (StopObjectIDs) or one tank (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the tank, the ReadingDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<DataEntities.SinglePhaseOilTankReading> GetMany(RequestContext rctx)
        {
            // A non-null result ends the method here, so the filters below apply only when
            // CoreReadings returns null.
            var coreReadings = ReadingFilters.CoreReadings<DataEntities.SinglePhaseOilTankReading>(rctx, "SinglePhaseOilTankReading", "Tank", "TankID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // fromDate is an inclusive lower bound in the query below and toDate an exclusive
            // upper one.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                var query = dbContext.SinglePhaseOilTankReading.Where(x => (rctx.StopObjectID == null || x.TankID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    // The cast gives TankID the nullable type of StopObjectID so the join keys
                    // match. Once a route or stop is requested, a reading whose tank has no
                    // FETTANKMASTER StopObject row drops out.
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.TankID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETTANKMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // Distinct collapses the repeats the joins produce when a tank has several
                // matching StopObject rows.
                return query.Distinct().ToList();
            }
        }
    }
}
