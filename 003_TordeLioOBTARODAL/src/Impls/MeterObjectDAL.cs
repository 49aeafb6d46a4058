/*
 * Saves and reads Meter rows, each method using its own mainEntities context. CreateMany upserts a
 * batch keyed on MeterID plus MeterTypeID against rows preloaded for the batch's meter IDs. Create
 * adds one row, and GetMany returns the rows of one MeterID.
 */
namespace TordeLio.OBTARO.DAL.Impls
{
    using System;
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTARO.DAL.Interfaces;
    using TordeLio.OBTARO.Model.Model;
    using System.Collections.Generic;
    using System.Linq;
    public class MeterObjectDAL : IMeter_MeterReadingDAL
    {
        /// <summary>
        /// Returns null when SaveChanges writes nothing, and objs otherwise.
        /// </summary>
        public IEnumerable<Meter> CreateMany(IEnumerable<Meter> objs)
        {
            IEnumerable<Meter> objInserted = null;
            using (mainEntities context = new mainEntities())
            {
                List<long?> objectIDs = objs.Select(x => x.MeterID).ToList();
                List<Meter> lst = context.Meter.AsNoTracking().Where(x => objectIDs.Contains(x.MeterID)).ToList();
                foreach (var curObj in objs.ToList())
                {

                    // Both MeterID and MeterTypeID must match. For example, with meter 12 type 3
                    // stored, an incoming meter 12 type 4 is added as a new row. The Value calls
                    // throw if either ID is null.
                    IEnumerable<Meter> existingEntries = lst.Where(x => x.MeterID.Value.Equals(curObj.MeterID.Value) && x.MeterTypeID.Value.Equals(curObj.MeterTypeID.Value));
                    if (existingEntries.ToList().Count > 0)
                    {
                        curObj.PK = existingEntries.First().PK;
                        context.Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        // Unmatched meters are added. Matched ones take the stored PK and are
                        // saved as full updates.
                        context.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        context.Meter.Add(curObj);
                    }
                }
                int status = context.SaveChanges();
                if (status > 0)
                {
                    objInserted = objs;
                }
            }
            return objInserted;
        }

        public Meter Create(Meter curObj)
        {
            Meter objInserted = null;
            using (mainEntities context = new mainEntities())
            {
                context.Meter.Add(curObj);
                int status = context.SaveChanges();
                if (status > 0)
                {
                    objInserted = curObj;
                }
            }
            return objInserted;
        }

        public IEnumerable<Meter> GetMany(RequestContext reqCxt)
        {
            IEnumerable<Meter> retReading = null;
            using (mainEntities context = new mainEntities())
            {
                // reqCxt.MeterID must have a value, or Value throws before the query runs.
                retReading = context.Meter.Where(x => x.MeterID.Value.Equals(reqCxt.MeterID.Value)).Distinct().ToList();
            }
            return retReading;
        }
    }
}
