/*
 * Reads and writes CustomReading rows and the typed value rows hung off them (bit, decimal,
 * string, text, integer and date readings), opening a fresh Entity Framework context in each
 * method so no state is shared between calls. CreateMany decides per item between update and
 * insert by matching on calendar day, ReadingID, stop object and reading entity, and saves the
 * batch in one SaveChanges; the restore path skips matching and bulk-inserts instead. GetMany
 * answers common request shapes with the shared StringConsts SQL and builds a LINQ query from the
 * RequestContext filters for everything else. Clear and Delete remove the typed value rows of a
 * ReadingID before writing or removing the parent reading.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    /// <summary>
    /// data access layer class to perform CRUD operation on CustomReadingObject data store
    /// </summary>
    public class CustomReadingObjectDAL : ICustomReadingsManagementDAL
    {
        /// <summary>
        /// update multiple readings in single call
        /// </summary>
        /// <param name="objs"></param>
        public void UpdateMany(IEnumerable<CustomReading> objs)
        {
            // Goes straight to the bulk helper with the table name; no context is opened here, so
            // nothing is tracked or matched against stored rows first.
            DataUtils.BulkUpdate<CustomReading>(objs, "CustomReading");
        }

        /// <summary>
        /// creating multiple readings in single call
        /// </summary>
        /// <param name="objs">objects to be created</param>
        /// <param name="isFromRestore">to know if it is invoked from restore functionality</param>
        /// <param name="isFromSync">to know if it is invoked from sync functionality</param>
        /// <returns></returns>
        public IEnumerable<CustomReading> CreateMany(IEnumerable<CustomReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            // Stays null unless SaveChanges reports at least one affected row or the restore path
            // runs, so callers receive null when the batch wrote nothing.
            IEnumerable<CustomReading> retVal = null;
            using (var dbContext = new mainEntities())
            {
                // Restore bypasses all matching, so rows that already exist are not merged with
                // the incoming ones.
                if (!isFromRestore)
                {
                    //using the below to get records in filter data set and to know which records in objs to be updated and which to be inserted
                    List<CustomReading> existingObjs = new List<CustomReading>();
                    // Sync mode skips the preload and queries the database once per item further
                    // down instead.
                    if (!isFromSync)
                    {
                        // Throws InvalidOperationException when objs is empty, because First()
                        // needs at least one item. The entity and stop object IDs of the whole
                        // batch scope the lookup.
                        var firstItem = objs.OrderBy(x => x.ReadingDate).First();
                        // Truncated to midnight so rows stored earlier on the same day still load:
                        // readings at 3 May 14:20 and 5 May 08:00 give 3 May 00:00, which keeps a
                        // stored 3 May 09:00 row.
                        DateTime beginDate = firstItem.ReadingDate.Date;
                        // The entity and stop object lists are filtered independently, so the
                        // preload can return pairings no single item has; the per-item match below
                        // narrows them down.
                        var rdngEntityIDs = objs.Select(x => x.ReadingEntityID).Distinct().ToList();
                        var stopObjectIDs = objs.Select(x => x.StopObjectID).Distinct().ToList();
                        // Loads every stored row for those entities and stop objects from the
                        // earliest date onward in one query, so the per-item matching below runs
                        // in memory instead of once per item.
                        existingObjs = dbContext.CustomReading.AsNoTracking()
                            .Where(x => rdngEntityIDs.Contains(x.ReadingEntityID)
                                        && stopObjectIDs.Contains(x.StopObjectID)
                                        && DateTime.Compare(x.ReadingDate, beginDate) >= 0).ToList();
                    }

                    // The incoming object itself is attached, so after saving it carries the
                    // stored PK on updates and the generated key on inserts.
                    foreach (var appEntry in objs)
                    {
                        CustomReading fetchedEntry = null;
                        if (!isFromSync)
                        {
                            // Runs in memory and compares only the date part, so a stored row and
                            // an incoming one with different times on the same day count as the
                            // same reading; each item's ReadingID must have a value, since .Value
                            // on an empty nullable throws.
                            fetchedEntry = existingObjs.FirstOrDefault(x => x.ReadingDate.Date == appEntry.ReadingDate.Date
                                                                       && x.ReadingID.Value.Equals(appEntry.ReadingID.Value)
                                                                       && x.StopObjectID == appEntry.StopObjectID
                                                                       && x.ReadingEntityID == appEntry.ReadingEntityID);
                        }
                        else
                        {
                            // TruncateTime performs the same day-only comparison inside the
                            // database query, costing one round trip per item.
                            fetchedEntry = dbContext.CustomReading.AsNoTracking()
                                                            .FirstOrDefault(x => DbFunctions.TruncateTime(x.ReadingDate) == DbFunctions.TruncateTime(appEntry.ReadingDate)
                                                            && x.ReadingID.Value.Equals(appEntry.ReadingID.Value)
                                                            && x.ReadingEntityID == appEntry.ReadingEntityID
                                                            && x.StopObjectID == appEntry.StopObjectID);
                        }
                        // The stored row was loaded with AsNoTracking, so attaching the incoming
                        // object under the same key does not clash with a tracked copy.
                        if (fetchedEntry != null)
                        {
                            // Copying the stored key makes the update target that row, and the
                            // Modified state writes every column from the incoming object.
                            appEntry.PK = fetchedEntry.PK;
                            dbContext.Entry(appEntry).State = EntityState.Modified;
                        }
                        else
                        {
                            dbContext.Entry(appEntry).State = EntityState.Added;
                            dbContext.CustomReading.Add(appEntry);
                        }
                    }
                    // All inserts and updates of the batch are committed in this single call.
                    if (dbContext.SaveChanges() > 0)
                    {
                        retVal = objs;
                    }
                }
                else
                {
                    //Insert data through SQLBulk copy
                    DataUtils.BulkInsert(objs, "CustomReading");
                    // Returns the input whatever the bulk insert actually wrote.
                    retVal = objs;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Create methods to add readingobject and notifiedattributes
        /// </summary>
        /// <param name="curObj"></param>
        /// <returns></returns>
        public CustomReading Create(CustomReading curObj)
        {
            CustomReading retObj = null;
            using (var dbContext = new mainEntities())
            {
                dbContext.CustomReading.Add(curObj);

                // Returns null when nothing was saved, otherwise the same instance, now carrying
                // any store-generated values.
                if (dbContext.SaveChanges() > 0)
                {
                    retObj = curObj;
                }

            }

            return retObj;
        }

        /// <summary>
        /// get readings for the request; the shared StringConsts queries serve the usual requests
        /// and leave out deleted rows and rows without a reading number: without a mode, one stop
        /// object of one type for one reading type, a list of stop objects for one reading type,
        /// or a list of reading types; in ForDate mode, a list of reading types of one stop object
        /// on that day. Otherwise the RequestContext filters apply, null meaning "don't filter":
        /// stop object, stop object type, reading type(s), stop, route (through the stop), the
        /// ReadingDate day range, and ShouldSync for the Sync, Count and NoSync modes.
        /// </summary>
        /// <param name="rctx"></param>
        /// <returns></returns>
        public IEnumerable<CustomReading> GetMany(RequestContext rctx)
        {
            DateTime? fromDate, toDate;
            // The range is used half-open, ReadingDate >= fromDate and < toDate, so a one-day
            // range covers that whole day.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            // The shortcut queries apply only when no mode and no dates were given; everything
            // else falls through to the ForDate branch or the composed query.
            if (rctx.Mode == null && rctx.FromDate == null && rctx.ToDate == null)
            {
                if (rctx.StopObjectID != null && rctx.StopObjectTypeID != null && rctx.ReadingTypeID != null)
                {
                    // The reading type is bound under the parameter name ReadingEntityID.
                    return DataUtils.GetData<object, CustomReading>(StringConsts.CustomReadingQuery, new { rctx.StopObjectTypeID, ReadingEntityID = rctx.ReadingTypeID, rctx.StopObjectID });
                }
                if (rctx.StopObjectIDs != null && rctx.ReadingTypeID != null)
                {
                    string ids = ReadingFilters.IdList(rctx.StopObjectIDs);
                    // IdList output is spliced into the SQL text; an empty string means no usable
                    // ids, and an empty list is returned without querying.
                    return ids.Length == 0 ? new List<CustomReading>() : DataUtils.GetData<object, CustomReading>(string.Format(StringConsts.CustomReadingMultipleObjectsQuery, ids), new { ReadingEntityID = rctx.ReadingTypeID });
                }
                // A request carrying a stop object, stop or route as well is left to the composed
                // query, which honours those filters.
                if (rctx.ReadingTypeIDs != null && rctx.StopObjectID == null && rctx.StopID == null && rctx.RouteID == null)
                {
                    string ids = ReadingFilters.IdList(rctx.ReadingTypeIDs);
                    return ids.Length == 0 ? new List<CustomReading>() : DataUtils.GetData<CustomReading>(string.Format(StringConsts.CustomReadingMultipleReadingTypesQuery, ids));
                }
            }
            if (rctx.Mode == StringConsts.ForDateMode && rctx.StopObjectID != null && rctx.ReadingTypeIDs != null)
            {
                string ids = ReadingFilters.IdList(rctx.ReadingTypeIDs);
                // Loads every row of the listed types for the stop object; the date range is
                // applied in memory on the next line, and a null fromDate keeps them all.
                var readings = ids.Length == 0 ? new List<CustomReading>() : DataUtils.GetData<CustomReading>(string.Format(StringConsts.CustomReadingMultipleReadingTypesForObjectQuery, ids, rctx.StopObjectID.Value));
                return readings.Where(x => fromDate == null || (x.ReadingDate >= fromDate && x.ReadingDate < toDate)).ToList();
            }

            // Null unless the mode is one that filters on ShouldSync.
            long? shouldSync = ReadingFilters.ShouldSync(rctx);
            bool anyType = rctx.ReadingTypeIDs == null;
            // The substituted empty list gives the query a non-null collection to reference, while
            // anyType makes its Contains term drop out.
            List<long?> typeIDs = rctx.ReadingTypeIDs ?? new List<long?>();
            using (var dbContext = new mainEntities())
            {
                // Each term has the form "filter is null or column matches", so any filter left
                // null drops out of the generated SQL.
                var query = dbContext.CustomReading.Where(x => (rctx.StopObjectID == null || x.StopObjectID == rctx.StopObjectID)
                                                    && (rctx.StopObjectTypeID == null || x.ObjectTypeID == rctx.StopObjectTypeID)
                                                    && (rctx.ReadingTypeID == null || x.ReadingEntityID == rctx.ReadingTypeID)
                                                    && (anyType || typeIDs.Contains(x.ReadingEntityID))
                                                    && (rctx.StopID == null || x.StopID == rctx.StopID)
                                                    && (fromDate == null || x.ReadingDate >= fromDate)
                                                    && (toDate == null || x.ReadingDate < toDate)
                                                    && (shouldSync == null || x.ShouldSync == shouldSync));
                // The join keeps only readings whose stop belongs to the route, so readings with
                // no matching stop are dropped whenever a route is given.
                if (rctx.RouteID != null)
                {
                    query = from x in query
                            join s in dbContext.Stop on x.StopID equals s.StopID
                            where s.RouteID == rctx.RouteID
                            select x;
                }
                // Materialised here because the context is disposed on leaving the using block.
                return query.Distinct().ToList();
            }
        }

        /// <summary>
        /// get all customReadingObjects
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CustomReading> GetAll()
        {
            IEnumerable<CustomReading> retVal = null;
            using (var dbContext = new mainEntities())
            {
                // The extra Count query makes an empty table return null rather than an empty
                // list.
                if (dbContext.CustomReading.Count() > 0)
                {
                    retVal = dbContext.CustomReading.Distinct().ToList();
                }
            }
            return retVal;
        }

        /// <summary>
        /// get all well readings from CustomReading table, it will filter based on Object type ID
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CustomReading> GetAllWellReadings()
        {
            IEnumerable<CustomReading> retVal = null;
            using (var dbContext = new mainEntities())
            {
                if (dbContext.CustomReading.Count() > 0)
                {
                    // Only rows whose ObjectTypeID equals 1; null for an empty table, but an empty
                    // list when rows exist and none match.
                    retVal = dbContext.CustomReading.Where(x => x.ObjectTypeID.Equals(1)).Distinct().ToList();
                }
            }
            return retVal;
        }

        /// <summary>
        /// empty the reading object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int Clear(CustomReading obj)
        {
            // Returns 1 once the value rows are cleared and -1 when no matching reading exists.
            int retVal = 1;
            IQueryable<BitReading> retCRBit;
            IQueryable<DecimalReading> retCRDecimal;
            IQueryable<StringReading> retCRString;
            IQueryable<TextReading> retCRText;
            IQueryable<IntegerReading> retCRInteger;
            IQueryable<DateReading> retCRDate;

            using (var dbContext = new mainEntities())
            {
                // Unlike CreateMany this matches the exact ReadingDate, time included, so a
                // reading saved at another time on the same day is not found.
                if (dbContext.CustomReading.AsNoTracking().Where(x => x.ReadingID.Value.Equals(obj.ReadingID.Value)
                                                                      && x.ReadingEntityID == obj.ReadingEntityID
                                                                      && x.ReadingID.Value.Equals(obj.ReadingID.Value)
                                                                      && x.ReadingDate == obj.ReadingDate).ToList().Count > 0)
                {
                    // These queries are deferred and run only when each foreach enumerates them.
                    retCRBit = dbContext.BitReading.Where(x => x.ReadingID.Value == obj.ReadingID.Value);
                    retCRDecimal = dbContext.DecimalReading.Where(x => x.ReadingID.Value == obj.ReadingID.Value);
                    retCRString = dbContext.StringReading.Where(x => x.ReadingID.Value == obj.ReadingID.Value);
                    retCRText = dbContext.TextReading.Where(x => x.ReadingID.Value == obj.ReadingID.Value);
                    retCRInteger = dbContext.IntegerReading.Where(x => x.ReadingID.Value == obj.ReadingID.Value);
                    retCRDate = dbContext.DateReading.Where(x => x.ReadingID.Value == obj.ReadingID.Value);

                    foreach (var item in retCRBit)
                    {
                        dbContext.BitReading.Remove(item);
                    }

                    foreach (var item in retCRString)
                    {
                        dbContext.StringReading.Remove(item);
                    }

                    foreach (var item in retCRDate)
                    {
                        dbContext.DateReading.Remove(item);
                    }

                    foreach (var item in retCRDecimal)
                    {
                        dbContext.DecimalReading.Remove(item);
                    }

                    foreach (var item in retCRInteger)
                    {
                        dbContext.IntegerReading.Remove(item);
                    }

                    foreach (var item in retCRText)
                    {
                        dbContext.TextReading.Remove(item);
                    }

                    // The reading row itself is kept: it is attached as Modified so obj's current
                    // values are written in the same SaveChanges as the deletions.
                    dbContext.Entry<CustomReading>(obj).State = System.Data.Entity.EntityState.Modified;
                    // The affected-row count is not checked; retVal is 1 whenever the reading
                    // existed.
                    dbContext.SaveChanges();
                    return retVal;
                }

                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// get entity from database
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public CustomReading GetEntityFromDB(CustomReading objs)
        {
            CustomReading retEnt = null;
            using (var dbContext = new mainEntities())
            {
                // Lookup is by primary key only; null when no row has that PK.
                retEnt = dbContext.CustomReading.FirstOrDefault(x => x.PK == objs.PK);
            }
            return retEnt;
        }

        /// <summary>
        /// delete multiple entries
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public int Delete(IEnumerable<CustomReading> objs)
        {
            using (mainEntities dbContext = new mainEntities())
            {
                // Saves after each item, so items processed before a failure stay deleted.
                foreach (var custRdng in objs)
                {
                    var retBitObjs = dbContext.DecimalReading.Where(x => x.ReadingID.Value == custRdng.ReadingID.Value);
                    dbContext.DecimalReading.RemoveRange(retBitObjs);
                    var retDecObjs = dbContext.BitReading.Where(x => x.ReadingID.Value == custRdng.ReadingID.Value);
                    dbContext.BitReading.RemoveRange(retDecObjs);
                    var retStrObjs = dbContext.StringReading.Where(x => x.ReadingID.Value == custRdng.ReadingID.Value);
                    dbContext.StringReading.RemoveRange(retStrObjs);
                    var retTxtObjs = dbContext.TextReading.Where(x => x.ReadingID.Value == custRdng.ReadingID.Value);
                    dbContext.TextReading.RemoveRange(retTxtObjs);
                    var retDateObjs = dbContext.DateReading.Where(x => x.ReadingID.Value == custRdng.ReadingID.Value);
                    dbContext.DateReading.RemoveRange(retDateObjs);
                    var retIntObjs = dbContext.IntegerReading.Where(x => x.ReadingID.Value == custRdng.ReadingID.Value);
                    dbContext.IntegerReading.RemoveRange(retIntObjs);
                    // Removes the first reading with that ReadingID after its value rows are
                    // queued for removal, so both go in the same SaveChanges.
                    var ret = dbContext.CustomReading.FirstOrDefault(x => x.ReadingID.Value == custRdng.ReadingID.Value);
                    dbContext.CustomReading.Remove(ret);
                    dbContext.SaveChanges();
                }
                // Counts the input, enumerating it again, rather than rows actually removed.
                return objs.Count();
            }
        }

        /// <summary>
        /// Gets the previous Reading.
        /// </summary>
        /// <param name="objectID"></param>
        /// <param name="objectTypeID"></param>
        /// <param name="curreventDate"></param>
        /// <returns></returns>
        public CustomReading GetPreviousReading(long objectID,
                                                    long objectTypeID, DateTime curreventDate, long readingEntityID)
        {
            // Finds the latest reading on a day strictly before curreventDate's day: for 10 Jun
            // 15:00, rows from 9 Jun qualify but earlier rows on 10 Jun do not. Among rows on that
            // day the latest CreatedOn wins; IsDeleted null or 0 counts as not deleted, and any
            // exception leaves the result null.
            CustomReading retVal = null;
            try
            {
                using (var dbContext = new mainEntities())
                {
                    var retObj = dbContext.CustomReading.Where(x => x.StopObjectID == objectID && x.ObjectTypeID == objectTypeID
                        && x.ReadingEntityID == readingEntityID
                        && (x.IsDeleted == null || (x.IsDeleted != null && x.IsDeleted.HasValue && x.IsDeleted.Value.Equals(0)))
                        && (
                            DbFunctions.TruncateTime(x.ReadingDate) < DbFunctions.TruncateTime(curreventDate))).
                                                    OrderByDescending(y => DbFunctions.TruncateTime(y.ReadingDate)).
                                                    ThenByDescending(z => z.CreatedOn.Value).Take(1);
                    // The query object is never null; Count and First each run a separate query.
                    if (retObj != null && retObj.Count() > 0)
                    {
                        retVal = retObj.First();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return retVal;
        }
    }
}
