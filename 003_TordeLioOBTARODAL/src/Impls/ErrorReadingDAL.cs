/*
 * Stores and reads error readings, opening and disposing a new mainEntities context in each
 * method. CreateMany upserts a batch by route, stop, stop object, reading type, view, attribute,
 * calendar day and exception, while Create always inserts. GetMany filters on whichever
 * RequestContext fields are set, and DeleteAll removes the rows of the given routes with one raw
 * SQL command.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;
using System.Data.Entity;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class ErrorReadingDAL : IErrorReadingDAL
    {
        /// <summary>
        /// Returns objs itself when SaveChanges wrote at least one row, otherwise null; every
        /// insert and update of the batch goes through that single save.
        /// </summary>
        public IEnumerable<ErrorReading> CreateMany(IEnumerable<ErrorReading> objs, bool isFromRestore = false)
        {
            IEnumerable<ErrorReading> retVal = null;
            using (mainEntities dbContext = new mainEntities())
            {
                foreach (ErrorReading curObj in objs.ToList())
                {
                    // Restored rows are inserted as they are, with no lookup for an existing
                    // match.
                    if (isFromRestore)
                    {
                        dbContext.Entry(curObj).State = EntityState.Added;
                        dbContext.ErrorReading.Add(curObj);
                    }
                    else
                    {
                        // AsNoTracking keeps the matched row out of the context, so curObj can be
                        // attached with the same PK without a key clash. ReadingDate is cut to the
                        // day, so readings at 08:00 and 17:30 of one day with equal keys count as
                        // the same row.
                        IQueryable<ErrorReading> query = 
                            dbContext.ErrorReading.AsNoTracking().Where(x => x.RouteID.Value == curObj.RouteID.Value
                                                    && x.StopID.Value == curObj.StopID.Value
                                                    && x.StopObjectID.Value == curObj.StopObjectID.Value
                                                    && x.ReadingTypeID.Value == curObj.ReadingTypeID.Value
                                                    && x.ReadingViewID.Value == curObj.ReadingViewID.Value
                                                    && x.AttributeID.Value == curObj.AttributeID.Value
                                                    && DbFunctions.TruncateTime(x.ReadingDate) == DbFunctions.TruncateTime(curObj.ReadingDate)
                                                    && x.ExceptionID == curObj.ExceptionID).AsQueryable();
                        if(query.ToList().Count > 0)
                        {
                            // The matched PK is copied onto curObj and the whole object is marked
                            // Modified, so every column of the stored row is overwritten with
                            // curObj's values.
                            curObj.PK = query.First().PK;
                            dbContext.Entry(curObj).State = EntityState.Modified;
                        }
                        else
                        {
                            dbContext.Entry(curObj).State = EntityState.Added;
                            dbContext.ErrorReading.Add(curObj);
                        }
                    }
                }
               if(dbContext.SaveChanges() > 0)
                {
                    retVal = objs;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Inserts one reading with no duplicate check and returns the same object when the save
        /// wrote a row, else null.
        /// </summary>
        public ErrorReading Create(ErrorReading objs)
        {
            ErrorReading retVal = null;
            using (mainEntities dbContext = new mainEntities())
            {
                dbContext.Entry(objs).State = EntityState.Added;
                dbContext.ErrorReading.Add(objs);
                if (dbContext.SaveChanges() > 0)
                {
                    retVal = objs;
                }
            }

            return retVal;
        }

        public IEnumerable<ErrorReading> GetMany(RequestContext rctx)
        {
            IEnumerable<ErrorReading> retVal = null;
            using (mainEntities dbContext = new mainEntities())
            {
                // A null field in rctx disables that filter, and FromDate selects one calendar day
                // rather than a range. ToList runs the query before the context is disposed and
                // gives an empty list when nothing matches.
                retVal = dbContext.ErrorReading.Where(x => (rctx.RouteID == null || x.RouteID.Value == rctx.RouteID.Value)
                                                    && (rctx.StopID == null || x.StopID.Value == rctx.StopID.Value)
                                                    && (rctx.StopObjectID == null || x.StopObjectID.Value == rctx.StopObjectID.Value)
                                                    && (rctx.ReadingTypeID == null || x.ReadingTypeID.Value == rctx.ReadingTypeID.Value)
                                                    && (rctx.ReadingViewID == null || x.ReadingViewID.Value == rctx.ReadingViewID.Value)
                                                    && (rctx.AttributeID == null || x.AttributeID.Value == rctx.AttributeID.Value)
                                                    && (rctx.FromDate == null || DbFunctions.TruncateTime(x.ReadingDate) == DbFunctions.TruncateTime(rctx.FromDate.Value))
                                                    && (rctx.ExceptionID == null || x.ExceptionID.Value == rctx.ExceptionID.Value)
                                                    && (rctx.IsFixed == null || x.IsFixed.Value == rctx.IsFixed.Value)).Distinct().ToList();
            }

            return retVal;
        }

        public bool DeleteAll(string routeIds)
        {
            List<long> ids = new List<long>();
            // routeIds is comma-separated, and parts that don't parse as a long are skipped, so
            // "12, x,7" yields the ids 12 and 7; a null string is treated as empty.
            foreach (string part in (routeIds ?? string.Empty).Split(','))
            {
                long id;
                if (long.TryParse(part.Trim(), out id))
                {
                    ids.Add(id);
                }
            }

            using (mainEntities dbContext = new mainEntities())
            {
                // The IN list is built from the parsed numbers. The command bypasses change
                // tracking, and the method returns true whatever row count it reports.
                dbContext.Database.ExecuteSqlCommand("delete from ErrorReading where routeid in (" + string.Join(",", ids) + ")");
            }
            return true;
        }
    }
}
