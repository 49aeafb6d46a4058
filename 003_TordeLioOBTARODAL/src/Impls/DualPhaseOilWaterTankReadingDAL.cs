/*
 * Stores and reads tank readings in the DualPhaseOilWaterTankReading table through Entity
 * Framework, and each method opens and disposes its own mainEntities context, so no tracked state
 * carries over between calls. CreateMany is the upsert path. A restore batch goes straight to a
 * bulk insert. Any other batch has each reading matched to a stored row on ReadingDate,
 * ReadingNumber and TankID, then the whole batch is written by one SaveChanges. GetMany tries the
 * shared ReadingFilters path first and builds its own filtered query only when that yields null.
 * Delete finds its row by the same key that CreateMany matches on, while GetEntityFromDB looks up
 * by PK.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Newtonsoft.Json;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class DualPhaseOilWaterTankReadingDAL : ITank_DualPhaseOilWaterTankReadingDAL
    {
        /// <summary>
        /// The batch and the table name are handed to DataUtils.BulkUpdate, and no context is
        /// opened here.
        /// </summary>
        public void UpdateMany(IEnumerable<DualPhaseOilWaterTankReading> objs)
        {
            DataUtils.BulkUpdate<DualPhaseOilWaterTankReading>(objs, "DualPhaseOilWaterTankReading");
        }

        public IEnumerable<DualPhaseOilWaterTankReading> CreateMany(IEnumerable<DualPhaseOilWaterTankReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<DualPhaseOilWaterTankReading> reVal = null;
            using (var db = new mainEntities())
            {

                // A restore skips key matching and ColorCodeBlob serialization, and returns the
                // same batch object from inside the using block.
                if (isFromRestore)
                {
                    DataUtils.BulkInsert<DualPhaseOilWaterTankReading>(objs, "DualPhaseOilWaterTankReading");
                    reVal = objs;
                    return reVal;
                }

                // For sync batches this list stays empty, and each reading is queried on its own
                // further down.
                List<DualPhaseOilWaterTankReading> curOldRecords = new List<DualPhaseOilWaterTankReading>();
                if (!isFromSync)
                {
                    // Existing rows for the batch's tanks are preloaded. First throws on an empty
                    // batch. Rows dated before the earliest reading in the batch are never
                    // candidates for a match.
                    var minEntity = objs.OrderBy(x => x.ReadingDate).First();
                    DateTime beginDate = minEntity.ReadingDate;
                    var DPOWTIDs = objs.Select(x => x.TankID).Distinct().ToList();
                    // For example, if the batch has readings from the 3rd and the 5th, every
                    // stored row for those tanks on or after the 3rd is loaded once, instead of one
                    // query per reading.
                    curOldRecords = db.DualPhaseOilWaterTankReading.AsNoTracking().Where(x => DPOWTIDs.Contains(x.TankID) && x.ReadingDate.CompareTo(beginDate) >= 0).ToList();
                }

                foreach (var curObj in objs)
                {
                    var appEntry = curObj;
                    DualPhaseOilWaterTankReading cmpObj = null;

                    // ColorCodeDict is written as JSON into ColorCodeBlob before the row is added
                    // or modified, so the inserts and updates below both store the serialized
                    // form.
                    appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);

                    if (!isFromSync)
                    {
                        // The match is done in memory against the preloaded rows and needs
                        // ReadingDate, ReadingNumber and TankID all equal.
                        cmpObj = curOldRecords.FirstOrDefault(x => ((x.ReadingDate == appEntry.ReadingDate) && (x.ReadingNumber.Equals(appEntry.ReadingNumber)) && (x.TankID == appEntry.TankID)));
                    }
                    else
                    {
                        // Sync readings cost one database round trip each, and this lookup has no
                        // lower date bound.
                        cmpObj = db.DualPhaseOilWaterTankReading.AsNoTracking().FirstOrDefault(x => ((x.ReadingDate == appEntry.ReadingDate) && (x.ReadingNumber.Equals(appEntry.ReadingNumber)) && (x.TankID == appEntry.TankID)));
                    }

                    if (cmpObj == null)
                    {
                        (db as DbContext).Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                        db.DualPhaseOilWaterTankReading.Add(appEntry);
                    }
                    else
                    {
                        // Copying the stored PK makes the Modified state below update the existing
                        // row with the incoming values instead of inserting a duplicate.
                        appEntry.PK = cmpObj.PK;
                        // A later reading with the same key replaces the one attached before it.
                        var tracked = db.DualPhaseOilWaterTankReading.Local.FirstOrDefault(x => x.PK == cmpObj.PK);
                        // Entity Framework refuses to track two objects with the same key, so the
                        // earlier one has to be detached before the new one is marked Modified.
                        if (tracked != null)
                        {
                            (db as DbContext).Entry(tracked).State = System.Data.Entity.EntityState.Detached;
                        }
                        (db as DbContext).Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                    }
                }

                // Inserts and updates are committed together in one SaveChanges. The batch is
                // returned only when at least one row was written; an empty sync batch writes
                // nothing, so the result is null.
                int insertCount = (db as DbContext).SaveChanges();
                if (insertCount > 0)
                {
                    reVal = objs;
                }
            }
            return reVal;
        }

        /// <summary>
        /// Validation on save is switched on for this context, so an entity that fails validation
        /// throws in SaveChanges instead of being inserted. The result is null when no row was
        /// written.
        /// </summary>
        public DualPhaseOilWaterTankReading Create(DualPhaseOilWaterTankReading curObj)
        {
            DualPhaseOilWaterTankReading reVal = null;

            using (var db = new mainEntities())
            {
                (db as DbContext).Configuration.ValidateOnSaveEnabled = true;
                db.DualPhaseOilWaterTankReading.Add(curObj);
                (db as DbContext).Entry(curObj).State = System.Data.Entity.EntityState.Added;

                int insertCount = (db as DbContext).SaveChanges();
                if (insertCount > 0)
                {
                    reVal = curObj;
                }
            }

            return reVal;
        }

        /// <summary>
        /// The result is null, not an empty list, when the table has no rows, and that case costs a
        /// separate Count query first.
        /// </summary>
        public IEnumerable<DualPhaseOilWaterTankReading> GetAll()
        {
            IEnumerable<DualPhaseOilWaterTankReading> listOfEntities = null;
            using (var db = new mainEntities())
            {
                if (db.DualPhaseOilWaterTankReading.Count() > 0)
                {
                    listOfEntities = db.DualPhaseOilWaterTankReading.Distinct().ToList();
                }
            }
            return listOfEntities;
        }

        /// <summary>
        /// The match is by PK only, and the result is null when no row has that PK; its context is
        /// disposed before the row is returned.
        /// </summary>
        public DualPhaseOilWaterTankReading GetEntityFromDB(DualPhaseOilWaterTankReading obj)
        {
            DualPhaseOilWaterTankReading dbObj = null;
            using (var db = new mainEntities())
            {
                dbObj = db.DualPhaseOilWaterTankReading.FirstOrDefault(x => x.PK == obj.PK);
            }
            return dbObj;
        }

        /// <summary>
        /// Only the first row with the same TankID, ReadingDate and ReadingNumber is removed, and
        /// the result is true whether or not any row matched.
        /// </summary>
        public bool Delete(DualPhaseOilWaterTankReading obj)
        {
            using (var db = new mainEntities())
            {
                var curEntity = db.DualPhaseOilWaterTankReading.FirstOrDefault(x => x.TankID == obj.TankID
                                                            && x.ReadingDate == obj.ReadingDate && x.ReadingNumber == obj.ReadingNumber);
                if (curEntity != null)
                {
                    db.DualPhaseOilWaterTankReading.Remove(curEntity);
                    (db as DbContext).SaveChanges();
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
        public IEnumerable<DualPhaseOilWaterTankReading> GetMany(RequestContext rctx)
        {
            var coreReadings = ReadingFilters.CoreReadings<DualPhaseOilWaterTankReading>(rctx, "DualPhaseOilWaterTankReading", "Tank", "TankID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // The filter below treats fromDate as inclusive and toDate as exclusive.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                // Each condition drops out when its value is null, so with no filters set every
                // row in the table is returned.
                var query = dbContext.DualPhaseOilWaterTankReading.Where(x => (rctx.StopObjectID == null || x.TankID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                // A tank is kept only if it has a StopObject row of the FETTANKMASTER type. A tank
                // linked to several stops comes back once per link, and Distinct below removes
                // those duplicates.
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.TankID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETTANKMASTER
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
