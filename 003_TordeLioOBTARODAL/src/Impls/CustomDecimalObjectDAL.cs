/*
 * Stores and reads the decimal values of custom readings, one row per ReadingID and AttributeID,
 * each method using its own short-lived mainEntities context. CreateMany upserts in bulk through
 * DataUtils, Create and UpdateMany use Entity Framework change tracking, and DeleteMany recolours
 * values instead of removing them.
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
    public class CustomDecimalObjectDAL : Interfaces.ICustomDecimalReadingsDAL
    {
        public IEnumerable<DecimalReading> CreateMany(IEnumerable<DecimalReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<DecimalReading> result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                // With isFromRestore set, every value goes straight to bulk insert with no check
                // for stored rows of the same reading and attribute.
                if (!isFromRestore)
                {
                    // A value without a ReadingID makes ReadingID.Value throw here; the distinct
                    // list keeps the following IN query short.
                    List<long> readingIDsList = objs.Select(x => x.ReadingID.Value).Distinct().ToList();

                    List<DecimalReading> newObjList = new List<DecimalReading>();
                    List<DecimalReading> existingObjList = new List<DecimalReading>();
                    // One untracked query brings back every stored value of those readings, which
                    // is all the in-memory match needs.
                    List<DecimalReading> _existObjs = con.DecimalReading.AsNoTracking().Where(x => readingIDsList.Contains(x.ReadingID.Value)).ToList();

                    foreach (var appEntry in objs)
                    {
                        // Example: input (R5, A2) and (R5, A3) against a stored (R5, A2) with PK
                        // 40 gives the first PK 40 for the update list and sends the second to the
                        // insert list; two input values with the same unmatched pair are both
                        // inserted.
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

                    // Update first, insert second; empty lists skip their bulk call.
                    if (existingObjList.Count > 0)
                    {
                        DataUtils.BulkUpdate(existingObjList, "DecimalReading");
                    }

                    if (newObjList.Count > 0)
                    {
                        //INSERT
                        DataUtils.BulkInsert(newObjList, "DecimalReading");
                    }
                    // The input sequence is returned as given, its matched values now holding
                    // stored PKs.
                    result = objs;
                }
                else
                {
                    DataUtils.BulkInsert(objs, "DecimalReading");
                    result = objs;
                }
            }
            return result;
        }

        public DecimalReading Create(DecimalReading curObj)
        {
            DecimalReading result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                con.DecimalReading.Add(curObj);
                // A zero from SaveChanges makes the result null.
                if (con.SaveChanges() > 0)
                {
                    result = curObj;
                }
            }

            return result;
        }

        public IEnumerable<DecimalReading> UpdateMany(IEnumerable<DecimalReading> objs)
        {
            IEnumerable<DecimalReading> result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                foreach (var obj in objs)
                {
                    // Setting Modified on a detached value makes SaveChanges update all its
                    // columns by key.
                    con.Entry(obj).State = EntityState.Modified;
                }

                // Null comes back when nothing was written, including for an empty input.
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
                    // The id is treated as a CustomReading PK and cast to int; Single throws
                    // unless exactly one row has it.
                    var data = con.CustomReading.Single(p => p.PK == (int)id);
                    DecimalReading itemToDelete = null;
                    // The full DecimalReading set is enumerated per id, and the tracked rows carry
                    // the colour change to SaveChanges.
                    foreach (var item in con.DecimalReading)
                    {
                        if (item.ReadingID.Value == data.ReadingID.Value)
                        {
                            // True is returned once any value of any given reading exists, even if
                            // none was Red.
                            del = true;
                            itemToDelete = item;
                            // Red becomes Green; values in any other colour are untouched and
                            // nothing is deleted.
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

        public IEnumerable<DecimalReading> GetEntitiesFromDB(CustomReading objs)
        {
            IEnumerable<DecimalReading> result = null;
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                // ToList materialises the rows before the context is disposed.
                result = con.DecimalReading.Where(x => x.ReadingID.Value == objs.ReadingID.Value).ToList();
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
        public IEnumerable<DecimalReading> GetMany(RequestContext rctx)
        {
            // A non-null list from the child query is returned as is, and the filters below are
            // skipped.
            var values = ReadingFilters.ChildValues<DecimalReading>(rctx, "DecimalReading");
            if (values != null)
            {
                return values;
            }

            DateTime? fromDate, toDate;
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            using (var con = new TordeLio.OBTARO.Model.Model.mainEntities())
            {
                // The day range is half-open, from inclusive and to exclusive; readings must have
                // a ReadingNumber above zero, and Distinct drops repeats the join produces when
                // several CustomReading rows share a ReadingID.
                return (from a in con.DecimalReading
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
