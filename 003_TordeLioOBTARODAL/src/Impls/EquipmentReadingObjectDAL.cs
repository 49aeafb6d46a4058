/*
 * Stores and reads equipment readings in the EquipmentReading table, and each method opens and
 * disposes its own mainEntities context. CreateMany is the upsert path. A restore bulk-inserts the
 * batch as given. Any other batch has each reading matched to a stored row on ReadingDate,
 * ReadingNumber and EquipmentID: the candidate rows are preloaded in one query for normal batches
 * and looked up one by one for sync. The batch is then written by a single SaveChanges. GetMany
 * uses the shared ReadingFilters result when there is one, and otherwise builds a query from the
 * RequestContext filters.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using Newtonsoft.Json;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class EquipmentReadingObjectDAL : IEquipmentReadingManagementDAL
    {
        /// <summary>
        /// UpdateMany does no matching of its own; the whole batch goes to DataUtils.BulkUpdate for
        /// the EquipmentReading table.
        /// </summary>
        public void UpdateMany(IEnumerable<EquipmentReading> objs)
        {
            DataUtils.BulkUpdate<EquipmentReading>(objs, "EquipmentReading");
        }

        public IEnumerable<EquipmentReading> CreateMany(IEnumerable<EquipmentReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<EquipmentReading> reVal = null;
            using (var db = new mainEntities())
            {
                // A restore skips matching and ColorCodeBlob serialization, so the batch is
                // inserted with whatever blob it already holds.
                if (isFromRestore)
                {
                    DataUtils.BulkInsert<EquipmentReading>(objs, "EquipmentReading");
                    reVal = objs;
                    return reVal;
                }

                // Stays empty for sync, where each reading is looked up by its own query instead.
                List<EquipmentReading> curOldRecords = new List<EquipmentReading>();
                if (!isFromSync)
                {
                    // Existing rows are preloaded for every equipment ID of the batch, from the
                    // earliest reading's date onward. An empty batch throws here.
                    var minEntity = objs.OrderBy(x => x.ReadingDate).First();
                    DateTime beginDate = minEntity.ReadingDate;
                    // For example, readings for two equipments dated the 3rd and the 5th load
                    // every stored row of both equipments dated on or after the 3rd.
                    var eqIDs = objs.Select(x => x.EquipmentID).Distinct().ToList();
                    curOldRecords = db.EquipmentReading.AsNoTracking().Where(x => eqIDs.Contains(x.EquipmentID) && x.ReadingDate.CompareTo(beginDate) >= 0).ToList();
                }

                foreach (var curObj in objs)
                {
                    var appEntry = curObj;
                    EquipmentReading cmpObj = null;

                    // The dictionary is serialized on each reading before matching, so both
                    // inserted and updated rows carry the JSON form.
                    appEntry.ColorCodeBlob = JsonConvert.SerializeObject(appEntry.ColorCodeDict);

                    if (!isFromSync)
                    {
                        // The lookup is in memory and needs ReadingDate, ReadingNumber and
                        // EquipmentID all equal.
                        cmpObj = curOldRecords.FirstOrDefault(x => ((x.ReadingDate == appEntry.ReadingDate) && (x.ReadingNumber.Equals(appEntry.ReadingNumber)) && (x.EquipmentID == appEntry.EquipmentID)));
                    }
                    else
                    {
                        // Sync readings need one query each, and the lookup is not limited by
                        // date.
                        cmpObj = db.EquipmentReading.AsNoTracking().FirstOrDefault(x => ((x.ReadingDate == appEntry.ReadingDate) && (x.ReadingNumber.Equals(appEntry.ReadingNumber)) && (x.EquipmentID == appEntry.EquipmentID)));
                    }

                    if (cmpObj == null)
                    {
                        (db as DbContext).Entry(appEntry).State = System.Data.Entity.EntityState.Added;
                        db.EquipmentReading.Add(appEntry);
                    }
                    else
                    {
                        // With the stored PK copied over, marking the reading Modified overwrites
                        // the existing row rather than adding a second one.
                        appEntry.PK = cmpObj.PK;
                        // A later reading with the same key replaces the one attached before it.
                        var tracked = db.EquipmentReading.Local.FirstOrDefault(x => x.PK == cmpObj.PK);
                        // Entity Framework cannot track two objects with one key, so the earlier
                        // object is detached first.
                        if (tracked != null)
                        {
                            (db as DbContext).Entry(tracked).State = System.Data.Entity.EntityState.Detached;
                        }
                        (db as DbContext).Entry(appEntry).State = System.Data.Entity.EntityState.Modified;
                    }
                }

                // One SaveChanges commits the whole batch. Null is returned when nothing was
                // written, for example for an empty sync batch.
                int insertCount = (db as DbContext).SaveChanges();
                if (insertCount > 0)
                {
                    reVal = objs;
                }
            }
            return reVal;
        }

        /// <summary>
        /// Returns the same object once the insert writes a row, and null otherwise.
        /// </summary>
        public EquipmentReading Create(EquipmentReading curObj)
        {
            EquipmentReading reVal = null;

            using (var db = new mainEntities())
            {
                db.EquipmentReading.Add(curObj);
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
        /// Returns null when the table is empty, after a separate Count query.
        /// </summary>
        public IEnumerable<EquipmentReading> GetAll()
        {
            IEnumerable<EquipmentReading> listOfEntities = null;
            using (var db = new mainEntities())
            {
                if (db.EquipmentReading.Count() > 0)
                {
                    listOfEntities = db.EquipmentReading.Distinct().ToList();
                }
            }
            return listOfEntities;
        }

        /// <summary>
        /// Looks up by PK alone and returns null on no match.
        /// </summary>
        public EquipmentReading GetEntityFromDB(EquipmentReading objs)
        {
            EquipmentReading dbObj = null;
            using (var db = new mainEntities())
            {
                dbObj = db.EquipmentReading.FirstOrDefault(x => x.PK == objs.PK);
            }
            return dbObj;
        }

        /// <summary>
        /// Deletes at most one row matching EquipmentID, ReadingDate and ReadingNumber, and reports
        /// true even when none matched.
        /// </summary>
        public bool Delete(EquipmentReading obj)
        {
            using (var db = new mainEntities())
            {
                var curEntity = db.EquipmentReading.FirstOrDefault(x => x.EquipmentID == obj.EquipmentID && x.ReadingDate == obj.ReadingDate && x.ReadingNumber == obj.ReadingNumber);
                if (curEntity != null)
                {
                    db.EquipmentReading.Remove(curEntity);
                    (db as DbContext).SaveChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Without a mode, a list of equipments (StopObjectIDs) or one equipment (StopObjectID) is read
        /// through the shared StringConsts queries, which leave out deleted rows and rows without
        /// a reading number. Otherwise the RequestContext filters apply, null meaning "don't
        /// filter": route and stop through the StopObject and Stop rows of the equipment, the ReadingDate
        /// day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        public IEnumerable<EquipmentReading> GetMany(RequestContext rctx)
        {
            var coreReadings = ReadingFilters.CoreReadings<EquipmentReading>(rctx, "EquipmentReading", "Equipment", "EquipmentID");
            if (coreReadings != null)
            {
                return coreReadings;
            }

            DateTime? fromDate, toDate;
            // The bounds filled here are applied with fromDate inclusive and toDate exclusive.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            using (var dbContext = new mainEntities())
            {
                // A null filter value disables its condition, so all rows pass when no filter is
                // set.
                var query = dbContext.EquipmentReading.Where(x => (rctx.StopObjectID == null || x.EquipmentID == rctx.StopObjectID)
                                                && (fromDate == null || x.ReadingDate >= fromDate)
                                                && (toDate == null || x.ReadingDate < toDate)
                                                && (shouldSync == null || x.ShouldSync == shouldSync));
                // Only equipments with a StopObject row of the FETEQUIPMENTMASTER type survive
                // this join, and an equipment on several stops is repeated until Distinct.
                if (rctx.RouteID != null || rctx.StopID != null)
                {
                    query = from x in query
                            join so in dbContext.StopObject on (long?)x.EquipmentID equals so.StopObjectID
                            join s in dbContext.Stop on so.StopID equals s.StopID
                            where so.StopObjectTypeID == (long)SLStopObjectTypes.FETEQUIPMENTMASTER
                                  && (rctx.RouteID == null || s.RouteID == rctx.RouteID)
                                  && (rctx.StopID == null || s.StopID == rctx.StopID)
                            select x;
                }
                // The query runs here, before the context is disposed.
                return query.Distinct().ToList();
            }
        }
    }
}
