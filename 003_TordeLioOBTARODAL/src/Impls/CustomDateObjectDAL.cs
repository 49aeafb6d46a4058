/*
 * Stores and reads the date values of custom readings, keyed by ReadingID and AttributeID, with a
 * fresh mainEntities context per method. CreateMany splits a batch into bulk updates and bulk
 * inserts, Create and UpdateMany save through Entity Framework change tracking, and DeleteMany
 * only turns Red values of the given readings Green.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class CustomDateObjectDAL : Interfaces.ICustomDateTimeReadingsDAL
    {
        public IEnumerable<DateReading> CreateMany(IEnumerable<DateReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<DateReading> result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                if (!isFromRestore)
                {
                    // ReadingID.Value throws if any incoming value has no ReadingID; the distinct
                    // IDs let one query fetch every stored value that could match.
                    List<long> readingIDsList = objs.Select(x => x.ReadingID.Value).Distinct().ToList();

                    List<DateReading> newObjList = new List<DateReading>();
                    List<DateReading> existingObjList = new List<DateReading>();
                    // AsNoTracking is enough because these rows are only read for their PK; the
                    // matching is done in memory.
                    List<DateReading> _existObjs = con.DateReading.AsNoTracking().Where(x => readingIDsList.Contains(x.ReadingID.Value)).ToList();

                    foreach (var appEntry in objs)
                    {
                        // Both IDs must agree for a match, so a new attribute on a known reading
                        // is inserted, not updated.
                        var recordExists = _existObjs.FirstOrDefault(x => x.ReadingID.Value.Equals(appEntry.ReadingID.Value) && x.AttributeID.Value.Equals(appEntry.AttributeID.Value));

                        if (recordExists != null)
                        {
                            //UPDATE
                            appEntry.PK = recordExists.PK;
                            existingObjList.Add(appEntry);
                        }
                        else
                        {
                            newObjList.Add(appEntry);
                        }
                    }

                    // Updates run before inserts, and each bulk helper is called only for a
                    // non-empty list.
                    if (existingObjList.Count > 0)
                    {
                        DataUtils.BulkUpdate(existingObjList, "DateReading");
                    }

                    if (newObjList.Count > 0)
                    {
                        //INSERT
                        DataUtils.BulkInsert(newObjList, "DateReading");
                    }
                    // The caller gets its own sequence back; matched values now carry the stored
                    // PK.
                    result = objs;
                }
                else
                {
                    DataUtils.BulkInsert(objs, "DateReading");
                    result = objs;
                }
            }
            return result;
        }

        public DateReading Create(DateReading curObj)
        {
            DateReading result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                con.DateReading.Add(curObj);
                // Returns null rather than the object when SaveChanges reports no rows written.
                if (con.SaveChanges() > 0)
                {
                    result = curObj;
                }
            }

            return result;
        }

        public IEnumerable<DateReading> UpdateMany(IEnumerable<DateReading> objs)
        {
            IEnumerable<DateReading> result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                foreach (var obj in objs)
                {
                    con.Entry(obj).State = EntityState.Modified;
                }

                // An empty input, or a save that writes no rows, returns null instead of the
                // input.
                if (con.SaveChanges() > 0)
                    result = objs;
            }

            return result;
        }

        public bool DeleteMany(IEnumerable<long> ids)
        {
            bool del = false;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                foreach (var id in ids)
                {
                    // The id names a CustomReading by PK, cast to int; Single throws if none or
                    // several rows match.
                    var data = con.CustomReading.Single(p => p.PK == (int)id);
                    DateReading itemToDelete = null;
                    // The whole DateReading set is enumerated for every id; tracked rows let the
                    // later SaveChanges persist the recolouring.
                    foreach (var item in con.DateReading)
                    {
                        if (item.ReadingID.Value == data.ReadingID.Value)
                        {
                            del = true;
                            itemToDelete = item;
                            // Only Red turns Green; other colours stay and no row is removed.
                            if (itemToDelete.ColorCode == (long)Colors.Red)
                            {
                                itemToDelete.ColorCode = (long)Colors.Green;
                            }
                        }
                    }
                }
                if (del)
                {
                    con.SaveChanges();
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<DateReading> GetEntitiesFromDB(CustomReading objs)
        {
            IEnumerable<DateReading> result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                // ToList reads the rows before the context is disposed.
                result = con.DateReading.Where(x => x.ReadingID.Value == objs.ReadingID.Value).ToList();
            }
            return result;
        }

        /// <summary>
        /// Values of given readings (ReadingIDs, or StopReadingIDs as the CustType and StopTotal
        /// modes pass them) are read through the shared StringConsts child query. Otherwise the
        /// values are found through their CustomReading, with the RequestContext filters on it,
        /// null meaning "don't filter": stop object, stop object type, stop and the ReadingDate
        /// day range. Both ways leave out values of deleted readings.
        /// </summary>
        public IEnumerable<DateReading> GetMany(RequestContext rctx)
        {
            // When the child query returns a list, that list is the answer and the filters below
            // are not applied.
            var values = ReadingFilters.ChildValues<DateReading>(rctx, "DateReading");
            if (values != null)
            {
                return values;
            }

            DateTime? fromDate, toDate;
            // Either bound may stay null, and that side of the range is then not filtered.
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                // From is inclusive and to exclusive, readings need a ReadingNumber above zero,
                // and Distinct removes duplicates the join yields when CustomReading rows share a
                // ReadingID.
                return (from a in con.DateReading
                        join r in con.CustomReading on a.ReadingID equals r.ReadingID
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
