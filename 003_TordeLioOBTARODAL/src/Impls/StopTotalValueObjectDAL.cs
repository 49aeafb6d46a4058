/*
 * Reads and writes per-stop totals (StopTotalValue rows) and runs two raw SQL reports over the
 * readings of one route. CreateMany upserts a batch keyed by stop, date and attribute, or
 * bulk-inserts it on restore, while Update overwrites rows by primary key. The delete methods
 * remove totals by stop, or by the routes their stops belong to. The readers filter totals through
 * the Stop table or to a single day. The two report methods fold rows of the StopLevelValues shape
 * into one tuple per stop object, with NaN where a value is missing, and each method opens and
 * disposes its own mainEntities context.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Requests;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class StopTotalValueObjectDAL : IStopTotalValueDAL
    {
        /// <summary>
        /// createEnt is set only on the non-restore path, and only when SaveChanges reports changed
        /// rows, so every other outcome returns null.
        /// </summary>
        public IEnumerable<StopTotalValue> CreateMany(IEnumerable<StopTotalValue> objs, bool isFromRestore = false)
        {
            IEnumerable<StopTotalValue> createEnt = null;
            using (var dbContext = new mainEntities())
            {
                if (isFromRestore)
                {
                    DataUtils.BulkInsert(objs, "StopTotalValue");
                }
                else
                {
                    foreach (var curObj in objs.ToList())
                    {
                        if (!isFromRestore)
                        {
                            // Finds a stored row with the same StopID, StopTotalDate and
                            // AttributeID. AsNoTracking keeps that row out of the context, so
                            // curObj, which will carry the same key, can be attached without a key
                            // conflict. The incoming StopTotalDate must have a value, since .Value
                            // is read.
                            var existingRecord = dbContext.StopTotalValue.AsNoTracking().Where(x => x.StopID == curObj.StopID && x.StopTotalDate.Value.Equals(curObj.StopTotalDate.Value)
                                && x.AttributeID == curObj.AttributeID).AsQueryable();
                            if (existingRecord.ToList().Count > 0)
                            {
                                // Copying the stored PK turns curObj into an update of that row,
                                // and the Modified state writes every column of curObj.
                                curObj.PK = existingRecord.First().PK;
                                dbContext.Entry(curObj).State = EntityState.Modified;
                            }
                            else
                            {
                                dbContext.Entry(curObj).State = EntityState.Added;
                                dbContext.StopTotalValue.Add(curObj);
                            }
                        }
                    }

                    if (dbContext.SaveChanges() > 0)
                    {
                        createEnt = objs;
                    }
                }
            }
            return createEnt;
        }

        /// <summary>
        /// Each total is joined to its Stop so the RouteID filter can apply. A null field in reqCxt
        /// makes its condition true, and FromDate and ToDate bound StopTotalDate inclusively at
        /// both ends. ToList runs the query before the context is disposed.
        /// </summary>
        public IEnumerable<StopTotalValue> GetStopTotals(RequestContext reqCxt)
        {
            IEnumerable<StopTotalValue> results = null;
            using (var dbContext = new mainEntities())
            {
                var recSet = dbContext.StopTotalValue;
                var stopSet = dbContext.Stop;
                results =
                    (from sto in recSet
                     join stop in stopSet on sto.StopID equals stop.StopID
                     where (
                            (reqCxt.RouteID == null || stop.RouteID == reqCxt.RouteID) &&
                             (reqCxt.StopID == null || stop.StopID == reqCxt.StopID) &&
                              (reqCxt.FromDate == null || sto.StopTotalDate >= reqCxt.FromDate) &&
                               (reqCxt.ToDate == null || sto.StopTotalDate <= reqCxt.ToDate)
                           )
                     select sto).Distinct().ToList();
            }
            return results;
        }

        /// <summary>
        /// The stop total of one stop, for one attribute (AttributeID) on the day of FromDate. A
        /// null AttributeID or FromDate does not filter. Returns null when no value is stored.
        /// </summary>
        public StopTotalValue GetStopTotalValue(RequestContext reqCxt)
        {
            DateTime? fromDate = reqCxt.FromDate.HasValue ? reqCxt.FromDate.Value.Date : (DateTime?)null;
            // FromDate at 14:30 on some day gives fromDate at midnight of that day and toDate at
            // midnight of the next, a half-open range covering exactly that day.
            DateTime? toDate = reqCxt.FromDate.HasValue ? reqCxt.FromDate.Value.Date.AddDays(1) : (DateTime?)null;
            using (var dbContext = new mainEntities())
            {
                // When several rows fall inside the day, ordering by StopTotalDate descending
                // returns the latest one.
                return dbContext.StopTotalValue.Where(x => x.StopID == reqCxt.StopID
                                                        && (reqCxt.AttributeID == null || x.AttributeID == reqCxt.AttributeID)
                                                        && (fromDate == null || (x.StopTotalDate >= fromDate && x.StopTotalDate < toDate)))
                                               .OrderByDescending(x => x.StopTotalDate).FirstOrDefault();
            }
        }

        public IEnumerable<StopTotalValue> Update(IEnumerable<StopTotalValue> objs)
        {
            IEnumerable<StopTotalValue> updateEnt = null;
            using (var dbContext = new mainEntities())
            {
                foreach (var curObj in objs)
                {
                    // Each object gets the current UTC time and is then attached and marked
                    // Modified, so one SaveChanges writes all columns to the row with its PK. objs
                    // is returned only when some row changed, and null otherwise.
                    curObj.LastModifiedDate = DateTime.UtcNow;
                    dbContext.StopTotalValue.Attach(curObj);
                    dbContext.Entry(curObj).State = EntityState.Modified;
                }
                var result = dbContext.SaveChanges();
                if (result > 0)
                {
                    updateEnt = objs;
                }
            }
            return updateEnt;
        }

        public int Delete(long stopID)
        {
            // DataUtils.BulkDelete removes the rows whose StopID column equals stopID, and its int
            // result is returned as is.
            return DataUtils.BulkDelete("StopTotalValue", new List<string>() { "StopID" }, new List<Object>() { stopID });
        }

        public void DeleteStoptotalByRouteIDs(string routeIDsList)
        {
            // For example, "12, ,34" splits into "12", " " and "34", and trimming and dropping
            // empty parts leaves "12" and "34". A null or blank list ends here without touching
            // the database.
            var routeIDs = (routeIDsList ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            if (routeIDs.Length == 0)
            {
                return;
            }
            // Two IDs give "{0},{1}", so ExecuteSqlCommand passes each route ID as a parameter
            // instead of placing it in the SQL text.
            var placeholders = string.Join(",", routeIDs.Select((x, i) => "{" + i + "}"));
            using (var dbContext = new mainEntities())
            {
                dbContext.Database.ExecuteSqlCommand("delete from stoptotalvalue where stopid in(select stopid from stop where RouteID in (" + placeholders + "))", routeIDs.Cast<object>().ToArray());
            }
        }

        //StopID, StopObject ID and their average Casing & Tubing Pressure values for the given date
        public IEnumerable<Tuple<long, long, double, double>> GetCasingTubingPressures(long routeID, DateTime forDate)
        {
            var casingTuble = new List<Tuple<long, long, double, double>>();
            using (var dbContext = new mainEntities())
            {
                // Averages DecimalReading values per stop object, stop and attribute. It takes
                // 'WR' readings of object type 1 on the route for the given day, keeping only
                // casing and tubing pressure, matched without regard to case. forDate becomes a
                // quoted yyyy-MM-dd literal that is compared with date(ReadingDate).
                var sqlQry = string.Format(@"select cr.StopObjectID,cr.StopID,ai.AttributeName,avg(dr.value) as AvgVal from CustomReading CR 
join DecimalReading DR on CR.ReadingID = DR.ReadingID
join ReadingType RT on CR.ReadingEntityID = RT.EntityID
join Stop S on CR.StopID = S.StopID
join AttributeInfo AI on RT.EntityViewID = AI.EntityViewID and AI.AttributeID = DR.AttributeID
where RT.TypeName = 'WR' and 
ai.attributename collate nocase in ('casingpressure','tubingpressure') and CR.ObjectTypeID = 1 and
S.RouteID = {0} and date(CR.ReadingDate) = {1}
group by cr.stopobjectID,cr.stopid,ai.attributename", routeID, "'" + forDate.ToString("yyyy-MM-dd") + "'");
                // SqlQuery maps result columns to StopLevelValues properties by name. The query
                // runs when the grouping below is enumerated, which happens inside the using
                // block.
                var stopLevelValues = dbContext.Database.SqlQuery<StopLevelValues>(sqlQry);
                var StopGroupings = stopLevelValues.GroupBy(x => new { x.StopObjectID, x.StopID });
                foreach (var curGrp in StopGroupings)
                {
                    var casingPrs = curGrp.FirstOrDefault(x => x.AttributeName.Equals("casingpressure", StringComparison.CurrentCultureIgnoreCase));
                    var tubingpr = curGrp.FirstOrDefault(x => x.AttributeName.Equals("tubingpressure", StringComparison.CurrentCultureIgnoreCase));
                    // For each attribute the first matching row is used, and a missing one becomes
                    // NaN. The tuple puts StopID before StopObjectID, the reverse of the SQL
                    // column order.
                    casingTuble.Add(new Tuple<long, long, double, double>(curGrp.Key.StopID, curGrp.Key.StopObjectID, (casingPrs != null ? casingPrs.AvgVal : Double.NaN),
                        (tubingpr != null ? tubingpr.AvgVal : Double.NaN)));
                }
            }
            return casingTuble;
        }

        //StopID, StopObject ID and their latest Well Test values up to the given date
        public IEnumerable<Tuple<long, long, double, double, double>> GetWellTestValues(long routeID, DateTime forDate)
        {
            var casingTuble = new List<Tuple<long, long, double, double, double>>();
            using (var dbContext = new mainEntities())
            {
                // The inner query finds, per stop object, the latest ReadingDate combined with
                // ReadingTime among 'WT' readings up to the given day's midnight literal. Joining
                // back keeps only readings at that exact moment, and their values are summed per
                // attribute under the column name AvgVal so they map onto StopLevelValues.
                var sqlQry = string.Format(@"select c.stopobjectid,c.stopid,ai.attributename,sum(dr.value) as AvgVal from CustomReading C join 
(
select CR.StopObjectID, max(datetime(CR.ReadingDate,CR.readingtime)) as ReadingDate from CustomReading CR 
join ReadingType RT on CR.ReadingEntityID = RT.EntityID
where RT.typename = 'WT' and CR.ReadingDate <= {1}
group by CR.StopObjectID) C1 on C.stopobjectid = C1.stopobjectid and datetime(C.readingDate,C.readingTime) = C1.readingDate
join DecimalReading DR on C.readingid = DR.readingid
join attributeinfo AI on AI.attributeid = DR.attributeid
join Stop S on C.StopID = S.StopID
where AI.attributename collate nocase in ('24HourOil', '24HourWater','24hourgas','24hroil','24hrwater','24hrgas') and C.ObjectTypeID = 1
and S.RouteID = {0}
group by c.stopobjectid,c.stopid,ai.attributename", routeID, "'" + forDate.ToString("yyyy-MM-dd") + " 00:00:00.000000'");
                var stopLevelValues = dbContext.Database.SqlQuery<StopLevelValues>(sqlQry);
                var StopGroupings = stopLevelValues.GroupBy(x => new { x.StopObjectID, x.StopID});
                foreach (var curGrp in StopGroupings)
                {
                    // Both the "24hour…" names and the shorter "24hr…" names the query returns
                    // are matched here.
                    var wellOil = curGrp.FirstOrDefault(x => x.AttributeName.Equals("24houroil", StringComparison.CurrentCultureIgnoreCase) || x.AttributeName.Equals("24hroil", StringComparison.CurrentCultureIgnoreCase));
                    var wellWater = curGrp.FirstOrDefault(x => x.AttributeName.Equals("24hourwater", StringComparison.CurrentCultureIgnoreCase) || x.AttributeName.Equals("24hrwater", StringComparison.CurrentCultureIgnoreCase));
                    var wellGas = curGrp.FirstOrDefault(x => x.AttributeName.Equals("24hourgas", StringComparison.CurrentCultureIgnoreCase) || x.AttributeName.Equals("24hrgas", StringComparison.CurrentCultureIgnoreCase));
                    // Tuple order is StopID, StopObjectID, then oil, water and gas, each NaN when
                    // no matching row was returned.
                    casingTuble.Add(new Tuple<long, long, double, double, double>(curGrp.Key.StopID, curGrp.Key.StopObjectID, (wellOil != null ? wellOil.AvgVal : Double.NaN),
                        (wellWater != null ? wellWater.AvgVal : Double.NaN), (wellGas != null ? wellGas.AvgVal : Double.NaN)));
                }
            }
            return casingTuble;
        }
    }


    /// <summary>
    /// Row shape for both raw SQL reports, filled by column name. AvgVal holds an average in the
    /// pressure query and a sum in the well-test query.
    /// </summary>
    public class StopLevelValues
    {
        public long StopObjectID { get; set; }
        public long StopID { get; set; }
        public string AttributeName { get; set; }
        public double AvgVal { get; set; }
    }
}
