/*
 * Reads and writes Stop rows through the mainEntities Entity Framework context, opening a fresh
 * context in every method so no tracked state is shared between calls. A stop is identified by the
 * pair StopID and RouteID when inserting or patching, by RouteID alone in GetStop and GetStops,
 * and by StopID alone when deleting. CreateMany, Update and UpdatePartial each save once and
 * return the caller's own sequence, or null when SaveChanges reports no affected rows.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class StopDAL : TordeLio.OBTARO.DAL.Interfaces.IStopManagementDAL
    {
        /// <summary>
        /// Upserts a batch: an input whose StopID and RouteID pair already exists overwrites that
        /// row under its PK, and any other input is inserted. For example, input StopID 5 on
        /// RouteID 2 with a stored row StopID 5 on RouteID 3 loads that row but does not match it,
        /// so a new row is added.
        /// </summary>
        public IEnumerable<TordeLio.OBTARO.DataEntities.Stop> CreateMany(IEnumerable<Stop> objs)
        {
            IEnumerable<Stop> retObjs = null;
            using (mainEntities context = new mainEntities())
            {
                List<long?> stopIDs = objs.Select(x => x.StopID).ToList();
                // One query covers all input StopIDs, and the rows are loaded without tracking so
                // that attaching curObj under the same PK below does not clash with a tracked copy
                // of that key.
                var existObjs = context.Stop.AsNoTracking()
                                        .Where(x => stopIDs.Contains(x.StopID.Value))
                                        .ToList();
                foreach(Stop curObj in objs.ToList())
                {
                    var existList = existObjs.Where(x => x.StopID.Value.Equals(curObj.StopID.Value)
                                                    && x.RouteID.Value.Equals(curObj.RouteID.Value));
                    if(existList.ToList().Count > 0)
                    {
                        // Copying the stored PK makes the Modified state update that row, and
                        // every mapped column is written from curObj, not only the changed ones.
                        curObj.PK = existList.First().PK;                        
                        context.Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        context.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        context.Stop.Add(curObj);
                    }
                }

                // The caller's objects are returned, not reloaded, and a save that affects no rows
                // leaves the result null.
                if (context.SaveChanges() > 0)
                {
                    retObjs = objs;
                }

            }
            return retObjs;
        }

        /// <summary>
        /// Inserts one stop and returns the same instance whatever SaveChanges reports.
        /// </summary>
        public TordeLio.OBTARO.DataEntities.Stop Create(Stop curObj)
        {
            using (mainEntities context = new mainEntities())
            {
                context.Stop.Add(curObj);                

                context.SaveChanges();
            }
            return curObj;
        }
        public TordeLio.OBTARO.DataEntities.Stop GetStop(RequestContext reqCxt)
        {
            Stop retObj = null;
            using (mainEntities context = new mainEntities())
            {
                // SingleOrDefault yields null when the route has no stop and throws when it has
                // more than one.
                retObj = context.Stop.Where(x => x.RouteID == reqCxt.RouteID).SingleOrDefault();
            }
            return retObj;
        }

        public IEnumerable<TordeLio.OBTARO.DataEntities.Stop> GetStops(RequestContext reqCxt)
        {
            IEnumerable<Stop> retObjs = null;
            using (mainEntities context = new mainEntities())
            {
                // The literal "All" skips the route filter and returns every stop, while any other
                // or null RequestLevel filters on reqCxt.RouteID.
                if(reqCxt.RequestLevel != null && reqCxt.RequestLevel.Equals("All"))
                {
                    retObjs = context.Stop.Select(x => x).Distinct().ToList();
                }
                else
                {
                    // ToList reads the rows before the context is disposed at the end of the using
                    // block, since a deferred query enumerated later would fail.
                    retObjs = context.Stop.Where(x => x.RouteID.Value.Equals(reqCxt.RouteID.Value))
                                            .Distinct()
                                            .ToList();
                }
                
            }
            return retObjs;
        }

        public IEnumerable<TordeLio.OBTARO.DataEntities.Stop> Update(IEnumerable<Stop> objs)
        {
            IEnumerable<Stop> retObjs = null;
            using (mainEntities context = new mainEntities())
            {
                foreach(var curObj in objs)
                {
                    // Each object is attached as is and marked Modified, so all its columns
                    // overwrite the row with its PK, and no existence check is made beforehand.
                    context.Stop.Attach(curObj);
                    context.Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                }

                if (context.SaveChanges() > 0)
                {
                    retObjs = objs;
                }
            }
            return retObjs;
        }

        /// <summary>
        /// Patches matched rows field by field, looking each one up by StopID and RouteID in its
        /// own query. Inputs without a match are skipped but still appear in the returned sequence.
        /// </summary>
        public IEnumerable<TordeLio.OBTARO.DataEntities.Stop> UpdatePartial(IEnumerable<Stop> objs, bool isFromDynRouting = false)
        {
            IEnumerable<Stop> retObjs = null;
            using (mainEntities context = new mainEntities())
            {
                foreach (var updObj in objs)
                {
                    var existObj = context.Stop.SingleOrDefault(p => p.StopID.Value.Equals(updObj.StopID.Value)
                                                            && p.RouteID.Value.Equals(updObj.RouteID.Value));
                    if(existObj != null)
                    {
                        existObj.DynRouteSequence = updObj.DynRouteSequence;
                        existObj.EventsCount = updObj.EventsCount;
                        existObj.Latitude = updObj.Latitude;
                        existObj.Longitude = updObj.Longitude;
                        existObj.Priority = updObj.Priority;
                        existObj.StopDistance = updObj.StopDistance;
                        existObj.TotalDuration = updObj.TotalDuration;
                        existObj.TotalScore = updObj.TotalScore;
                        // Calls flagged isFromDynRouting keep the stored UserSequence, so only a
                        // caller without that flag can change it.
                        if(!isFromDynRouting)
                        {
                            existObj.UserSequence = updObj.UserSequence;
                        }
                        
                        context.Stop.Attach(existObj);
                        context.Entry(existObj).State = System.Data.Entity.EntityState.Modified;
                    }                    
                }

                if (context.SaveChanges() > 0)
                {
                    retObjs = objs;
                }
            }
            return retObjs;
        }

        /// <summary>
        /// The IDs are matched against StopID, not PK. SaveChanges runs once per matched ID, so
        /// retVal is the count from the last save and stays 0 if no ID matched.
        /// </summary>
        public int Delete(IEnumerable<int> lIDs)
        {
            int retVal = 0;
            using (mainEntities context = new mainEntities())
            {
                foreach (int curID in lIDs)
                {
                    // Every stop with this StopID is removed, on whichever route it appears.
                    var curObjs = context.Stop.Where(p => p.StopID.Value.Equals(curID)).ToList();
                    if(curObjs.Count > 0)
                    {
                        context.Stop.RemoveRange(curObjs);
                        // Saving inside the loop commits each StopID separately, so a failure on a
                        // later ID leaves earlier removals in place.
                        retVal = context.SaveChanges();
                    }
                }                
            }
            return retVal;
        }
}

    
}
