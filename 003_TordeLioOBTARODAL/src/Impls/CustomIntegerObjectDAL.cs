/*
 * Stores and reads IntegerReading values, each tied to a reading by ReadingID, using a fresh
 * mainEntities context per call that is disposed before the method returns. Batch writes go
 * through DataUtils bulk helpers, while single and modified rows go through Entity Framework
 * change tracking. Reads either defer to the shared ReadingFilters helpers or join to
 * CustomReading for filtering. "Deleting" recolors values rather than removing rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.Model;
using System.Data.Entity;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class CustomIntegerObjectDAL : ICustomIntegerReadingsDAL
    {
        /// <summary>
        /// Returns the input sequence itself, not reloaded rows, so PKs filled in here are visible
        /// to the caller only on update entries.
        /// </summary>
        public IEnumerable<IntegerReading> CreateMany(IEnumerable<IntegerReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<IntegerReading> returnValue = null;
            using(mainEntities ns = new mainEntities())
            {
                // A restore skips the existence lookup and bulk-inserts everything as given.
                if(!isFromRestore)
                {
                    List<long> readingIDsList = objs.Select(x => x.ReadingID.Value).Distinct().ToList();
                    List<IntegerReading> toAdd = new List<IntegerReading>();
                    List<IntegerReading> toUpdate = new List<IntegerReading>();
                    // One query fetches all stored values for the incoming ReadingIDs; matching
                    // then happens in memory. ReadingID and AttributeID must be non-null, since
                    // .Value throws otherwise.
                    List<IntegerReading> entities = ns.IntegerReading.AsNoTracking().Where(x => readingIDsList.Contains(x.ReadingID.Value)).ToList();
                    foreach(IntegerReading appEntry in objs)
                    {
                        // A stored value matches on the pair (ReadingID, AttributeID). Example:
                        // incoming (5,1) and (5,2) with stored (5,1) PK 9 gives (5,1) PK 9 to
                        // update and (5,2) to insert.
                        IntegerReading found = entities.FirstOrDefault(x => x.ReadingID.Value.Equals(appEntry.ReadingID.Value) && x.AttributeID.Value.Equals(appEntry.AttributeID.Value));
                        if(found != null)
                        {
                            appEntry.PK = found.PK;
                            toUpdate.Add(appEntry);
                        }
                        else
                        {
                            toAdd.Add(appEntry);
                        }
                    }
                    if(toUpdate.Count > 0)
                        DataUtils.BulkUpdate(toUpdate, "IntegerReading");
                    if(toAdd.Count > 0)
                        DataUtils.BulkInsert(toAdd, "IntegerReading");
                    returnValue = objs;
                }
                else
                {
                    DataUtils.BulkInsert(objs, "IntegerReading");
                    returnValue = objs;
                }
            }
            return returnValue;
        }


        public IntegerReading Create(IntegerReading curObj)
        {
            IntegerReading returnval = null;
            using (mainEntities ns = new mainEntities())
            {
                ns.IntegerReading.Add(curObj);

                // Returns null when nothing was written.
                if (ns.SaveChanges() > 0)
                    returnval = curObj;
            }
            return returnval;
        }

        public IEnumerable<IntegerReading> UpdateMany(IEnumerable<IntegerReading> objs)
        {
            IEnumerable<IntegerReading> returnValue = null;
            using (mainEntities ns = new mainEntities())
            {
                ns.Configuration.ValidateOnSaveEnabled = true;
                foreach (IntegerReading curData in objs)
                {
                    // Marking as Modified writes every column of each entity, so callers must pass
                    // fully populated objects with valid PKs.
                    ns.Entry(curData).State = System.Data.Entity.EntityState.Modified;
                }

                // Returns null when SaveChanges reports zero affected rows.
                if (ns.SaveChanges() > 0)
                    returnValue = objs;
            }

            return returnValue;
        }

        public bool DeleteMany(IEnumerable<long> ids)
        {
            bool markedDeleted = false;
            using (mainEntities ns = new mainEntities())
            {

                // Each long id is converted to int here. Single throws if no CustomReading, or
                // more than one, has that PK.
                foreach (int currObj in ids)
                {
                    CustomReading entityObj = ns.CustomReading.Single(p => p.PK == currObj);
                    IntegerReading obj = null;
                    // Walks the whole IntegerReading set for each id; tracked entities keep their
                    // color edits until SaveChanges.
                    foreach (IntegerReading curObj in ns.IntegerReading)
                    {
                        if (curObj.ReadingID.Value == entityObj.ReadingID.Value)
                        {
                            // Set for any value of the reading, even one that is not Red, so a
                            // match alone makes the method return true.
                            markedDeleted = true;
                            obj = curObj;
                            if (obj.ColorCode == (long)Colors.Red)
                                obj.ColorCode = (long)Colors.Green;
                        }
                    }
                }

                if (markedDeleted)
                {
                    ns.SaveChanges();
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<IntegerReading> GetEntitiesFromDB(CustomReading objs)
        {
            IEnumerable<IntegerReading> returnVal = null;
            using (mainEntities ns = new mainEntities())
            {
                // ToList runs the query before the context is disposed; a deferred query would
                // fail when enumerated later.
                returnVal =  ns.IntegerReading.Where(x => x.ReadingID.Value == objs.ReadingID.Value).ToList();
            }
            return returnVal;
        }

        /// <summary>
        /// Values of given readings (ReadingIDs, or StopReadingIDs as the CustType and StopTotal
        /// modes pass them) are read through the shared StringConsts child query. Otherwise the
        /// values are found through their CustomReading, with the RequestContext filters on it,
        /// null meaning "don't filter": stop object, stop object type, stop and the ReadingDate
        /// day range. Both ways leave out values of deleted readings.
        /// </summary>
        public IEnumerable<IntegerReading> GetMany(RequestContext rctx)
        {
            // A non-null result means the child query handled the request, and the join below is
            // skipped.
            var values = ReadingFilters.ChildValues<IntegerReading>(rctx, "IntegerReading");
            if (values != null)
            {
                return values;
            }

            DateTime? fromDate, toDate;
            // The upper bound is exclusive, as the comparison below uses less-than.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            using (var ns = new mainEntities())
            {
                // Readings also need ReadingNumber above zero. Distinct drops duplicates the join
                // yields when several CustomReading rows share a ReadingID, and ToList
                // materializes before the context closes.
                return (from a in ns.IntegerReading
                        join r in ns.CustomReading on a.ReadingID equals r.ReadingID
                        where (rctx.StopObjectID == null || r.StopObjectID == rctx.StopObjectID)
                              && (rctx.StopObjectTypeID == null || r.ObjectTypeID == rctx.StopObjectTypeID)
                              && (rctx.StopID == null || r.StopID == rctx.StopID)
                              && (fromDate == null || r.ReadingDate >= fromDate)
                              && (toDate == null || r.ReadingDate < toDate)
                              && (r.IsDeleted == null || r.IsDeleted == 0) && r.ReadingNumber > 0
                        select a).Distinct().ToList();
            }
        }
    }
}
