/*
 * Maintains the Well master table and reads the latest well reading to tell whether a well is
 * down. Batch create is an upsert: an incoming well whose WellID and WellTypeID match a stored row
 * takes that row's PK and is saved as an update, and any other well is inserted. Each method uses
 * its own short-lived mainEntities context, and results are materialised before it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace TordeLio.OBTARO.DAL.Impls
{
    using DAL.Interfaces;
    using Model;
    using Model.Model;
    using TordeLio.OBTARO.DataEntities;

    /// <summary>
    /// main DAL impl for well interface
    /// </summary>
    public class WellObjectDAL : IWell_DAL
    {
        /// <summary>
        /// add given wells, updating the ones that already exist
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public IEnumerable<DataEntities.Well> CreateMany(IEnumerable<DataEntities.Well> objs)
        {
            IEnumerable<DataEntities.Well> returnList = null;
            using (var contextIns = new mainEntities())
            {

                // Every incoming well needs WellID and WellTypeID set, because the matching below
                // reads their Value and throws on null.
                List<long?> objectIDs = objs.Select(x => x.WellID).ToList();


                // Existing rows load without tracking, so attaching an incoming object with the
                // same PK below does not clash with a tracked copy of that row.
                List<DataEntities.Well> dataObjs = contextIns.Well
                                                                    .AsNoTracking()
                                                                    .Where(x => objectIDs.Contains(x.WellID.Value))
                                                                    .ToList();

                foreach (var curObj in objs.ToList())
                {
                    // Both IDs must match. For example, an incoming WellID 7 with type 2 against a
                    // stored WellID 7 with type 3 finds no match and is inserted as a new row.
                    var existingObj = dataObjs.Where(x => x.WellID.Value.Equals(curObj.WellID.Value)
                                                       && x.WellTypeID.Value.Equals(curObj.WellTypeID.Value));

                    if (existingObj.ToList().Count > 0)
                    {
                        // Copying the stored PK makes the update target the existing row, and
                        // setting Modified attaches the object and writes all its columns.
                        curObj.PK = existingObj.First().PK;
                        contextIns.Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        contextIns.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        contextIns.Well.Add(curObj);
                    }
                }

                // The input sequence is returned when any row was written, otherwise null.
                if (contextIns.SaveChanges() > 0)
                {
                    returnList = objs;
                }
            }

            return returnList;
        }


        /// <summary>
        /// add single well entry
        /// </summary>
        /// <param name="curObj"></param>
        /// <returns></returns>
        public DataEntities.Well Create(DataEntities.Well curObj)
        {
            DataEntities.Well returnObj = null;
            using (var contextIns = new mainEntities())
            {
                contextIns.Well.Add(curObj);
                if (contextIns.SaveChanges() > 0)
                {
                    returnObj = curObj;
                }
            }

            return returnObj;
        }

        /// <summary>
        /// fetch a well entry for single wellID
        /// </summary>
        /// <param name="wellID"></param>
        /// <returns></returns>

        public DataEntities.Well GetWellFromID(Int64 wellID)
        {

            DataEntities.Well returnObj = null;
            using (var contextIns = new mainEntities())
            {
                // Only active wells, with IsActive equal to 1, are found. When several rows share
                // the WellID, the first one the query returns wins, since there is no ordering.
                returnObj = contextIns
                            .Well
                            .Where(x => x.WellID.Value.Equals(wellID)
                                        && x.IsActive.Value.Equals(1)).FirstOrDefault();
            }

            return returnObj;
        }


        /// <summary>
        /// Check if well is down or running
        /// </summary>
        /// <param name="wellID"></param>
        /// <returns></returns>
        public Boolean IsWellDown(Int64 wellID)
        {
            Boolean returnVal = false; ;
            try
            {
                using (var contextIns = new mainEntities())
                {

                    // The newest reading is chosen by ReadingDate. All readings for the well are
                    // loaded before only the first is kept.
                    var wellReadings = contextIns.WellReadings.Where(x => x.WellID.Value.Equals(wellID))
                                                             .OrderByDescending(y => y.ReadingDate.Value)
                                                             .ToList()
                                                             .Take(1);

                    if (wellReadings != null
                        && wellReadings.Count() > 0)
                    {
                        WellReading curReading = wellReadings.First();
                        if (curReading != null)
                        {

                            // A well counts as down only when its latest reading has a DownTime
                            // above zero. A null or zero DownTime, no readings or any exception
                            // all give false, even when an older reading was down.
                            if (curReading.DownTime.HasValue)
                            {
                                if (curReading.DownTime.HasValue)
                                {
                                    if (curReading.DownTime.Value > 0)
                                    {
                                        returnVal = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return returnVal;
        }


        /// <summary>
        /// return all wells from the well master table
        /// </summary>
        /// <returns></returns>
        public List<DataEntities.Well> GetAllWells()
        {


            using (var contextIns = new mainEntities())
            {
                // ToList runs inside the using block because the context is disposed when the
                // method returns.
                return contextIns.Well.ToList();
            }


        }
    }
}
