using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DAL.Interfaces;
using DbFunctions = System.Data.Entity.DbFunctions;
using System;
using TordeLio.OBTARO.Common;
using System.Data;
using TordeLio.OBTARO.Common.Requests;


namespace TordeLio.OBTARO.DAL.Impls
{
    public class CustomStringObjectDAL : ICustomStringReadingsDAL
    {
        /// <summary>
        /// insert multiple string readings at a time
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="isFromRestore"></param>
        /// <param name="isFromSync"></param>
        /// <returns></returns>
        public IEnumerable<StringReading> CreateMany(IEnumerable<StringReading> objs, bool isFromRestore = false, bool isFromSync = false)
        {
            IEnumerable<StringReading> retVal = null;
            using (var dbContext = new mainEntities())
            {

                if (!isFromRestore)
                {
                    //using the below to get records in filter data set and to know which records in objs to be updated and which to be inserted
                    var readingIDsList = objs.Select(x => x.ReadingID.Value).Distinct().ToList();
                    var newLst = new List<StringReading>();
                    var existingList = new List<StringReading>();


                    var existingObjs = dbContext.StringReading.AsNoTracking().
                      Where(x => readingIDsList.Contains(x.ReadingID.Value)).ToList();

                    foreach (var appEntry in objs)
                    {
                        // A stored value is matched by reading ID and attribute ID, so each
                        // attribute of a reading has at most one matched row.
                        var fetchedEntry = existingObjs.FirstOrDefault(x => x.ReadingID.Value.Equals(appEntry.ReadingID.Value) && x.AttributeID.Value.Equals(appEntry.AttributeID.Value));

                        if (fetchedEntry != null)
                        {
                            // Reusing the stored PK lets the bulk update overwrite that row
                            // instead of inserting a second one.
                            appEntry.PK = fetchedEntry.PK;
                            existingList.Add(appEntry);
                        }
                        else
                        {
                            newLst.Add(appEntry);
                        }

                    }
                    if (existingList.Count > 0)
                    {
                        //Update data through SQLBulk copy
                        DataUtils.BulkUpdate(existingList, "StringReading");
                    }
                    if (newLst.Count > 0)
                    {
                        //Insert data through SQLBulk copy
                        DataUtils.BulkInsert(newLst, "StringReading");
                    }
                    retVal = objs;
                }
                else
                {
                    //Insert data through SQLBulk copy
                    DataUtils.BulkInsert(objs, "StringReading");
                    retVal = objs;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Create CustomReadingsString
        /// </summary>
        /// <param name="curObj">custom reading object</param>
        /// <returns></returns>
        public StringReading Create(StringReading curObj)
        {
            StringReading retObj = null;
            using (var dbContext = new mainEntities())
            {
                dbContext.StringReading.Add(curObj);

                if (dbContext.SaveChanges() > 0)
                {
                    retObj = curObj;
                }

            }

            return retObj;
        }

        /// <summary>
        /// update string readings
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public IEnumerable<StringReading> UpdateMany(IEnumerable<StringReading> objs)
        {
            IEnumerable<StringReading> retVal = null;
            using (var dbContext = new mainEntities())
            {
                foreach (var item in objs)
                {
                    dbContext.Entry<StringReading>(item).State = System.Data.Entity.EntityState.Modified;
                }

                if (dbContext.SaveChanges() > 0)
                {
                    retVal = objs;
                }
            }

            return retVal;
        }

        /// <summary>
        /// delete multiple string readings
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool DeleteMany(IEnumerable<long> ids)
        {
            bool retVal = false;
            using (var dbContext = new mainEntities())
            {
                // Each id is cast to int, so ids above int range overflow. Single throws when no
                // reading has that PK.
                foreach (int currObj in ids)
                {
                    CustomReading retCR = dbContext.CustomReading.Single(p => p.PK == currObj);
                    StringReading retSR = null;
                    // Every StringReading row is loaded and scanned for each id. Matching red
                    // values are switched to green rather than deleted.
                    foreach (StringReading element in dbContext.StringReading)
                    {
                        if (element.ReadingID.Value == retCR.ReadingID.Value)
                        {
                            retVal = true;
                            retSR = element;
                            if (retSR.ColorCode == (long)Colors.Red)
                            {
                                retSR.ColorCode = (long)Colors.Green;
                            }
                        }
                    }
                }
                // Changes are saved only when at least one string value matched any of the ids.
                if (retVal)
                {
                    dbContext.SaveChanges();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// get string object from db based on reading id and attribute id
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public IEnumerable<StringReading> GetEntitiesFromDB(CustomReading objs)
        {
            IEnumerable<StringReading> retobjs = null;
            using (var dbContext = new mainEntities())
            {
                retobjs = dbContext.StringReading.Where(x => x.ReadingID.Value == objs.ReadingID.Value).ToList();
            }

            return retobjs;
        }

        /// <summary>
        /// Values of given readings (ReadingIDs, or StopReadingIDs as the CustType and StopTotal
        /// modes pass them) are read through the shared StringConsts child query. Otherwise the
        /// values are found through their CustomReading, with the RequestContext filters on it,
        /// null meaning "don't filter": stop object, stop object type, stop and the ReadingDate
        /// day range. Both ways leave out values of deleted readings.
        /// </summary>
        public IEnumerable<StringReading> GetMany(RequestContext rctx)
        {
            var values = ReadingFilters.ChildValues<StringReading>(rctx, "StringReading");
            if (values != null)
            {
                return values;
            }

            DateTime? fromDate, toDate;
            ReadingFilters.DateRange(rctx, out fromDate, out toDate);
            using (var dbContext = new mainEntities())
            {
                return (from a in dbContext.StringReading
                        join r in dbContext.CustomReading on a.ReadingID equals r.ReadingID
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
