/*
 * Reads and writes StopObjectEvent rows through the mainEntities context, opening a fresh context
 * in each method so no tracked entity outlives a call. Batches are written either through
 * DataUtils.BulkInsert or through one SaveChanges, and single rows through Add plus SaveChanges.
 * Reads pick their filter from the RequestContext. Deletes work either by event ID through the
 * change tracker or by route through raw SQL. Most write methods return the input objects, not
 * reloaded rows, or null when SaveChanges reports no rows written.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class StopObjectEventDAL : IStopObjectEventManagementDAL
    {
        public IEnumerable<StopObjectEvent> CreateMany(IEnumerable<StopObjectEvent> objs)
        {
            IEnumerable<StopObjectEvent> objsResp = null;

            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // DataUtils.BulkInsert writes the rows into the StopObjectEvent table without
                // going through ctx, and the input is then returned unchanged.
                DataUtils.BulkInsert<StopObjectEvent>(objs, "StopObjectEvent");
                objsResp = objs;
            }
            return objsResp;
        }
        public StopObjectEvent Create(StopObjectEvent curObj)
        {
            StopObjectEvent objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                ctx.StopObjectEvent.Add(curObj);
                // SaveChanges returns the count of rows written; when it is 0 the method returns
                // null instead of the entity.
                if (ctx.SaveChanges() > 0)
                {
                    objResp = curObj;
                }
            }
            return objResp;
        }

        public StopObjectEvent Get(RequestContext reqCxt)
        {
            StopObjectEvent objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // SingleOrDefault gives null when no event has this EventID and throws when more
                // than one does.
                objResp = ctx.StopObjectEvent.Where(x => x.EventID.Value.Equals(reqCxt.StopObjectEventID.Value)).SingleOrDefault();
            }
            return objResp;
        }

        public IEnumerable<StopObjectEvent> GetMany(RequestContext reqCxt)
        {
            List<StopObjectEvent> objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                IQueryable<StopObjectEvent> optsQuery = null;
                // Mode "Sync" is checked first, so it overrides RequestLevel: Mode "Sync" with
                // RequestLevel "Stop" still filters by route and keeps only rows whose IsActive is
                // 0.
                if(reqCxt.Mode == "Sync")
                {
                    optsQuery = ctx.StopObjectEvent.Where(x => x.RouteID.Value.Equals(reqCxt.RouteID.Value) && x.IsActive.Value.Equals(0));
                }
                else if (reqCxt.RequestLevel == "All")
                {
                    optsQuery = ctx.StopObjectEvent.Select(x => x);
                }
                else if (reqCxt.RequestLevel == "Route")
                {
                    optsQuery = ctx.StopObjectEvent.Where(x => x.RouteID.Value.Equals(reqCxt.RouteID.Value));
                }
                else if(reqCxt.RequestLevel == "Stop")
                {
                    optsQuery = ctx.StopObjectEvent.Where(x => x.StopID.Value.Equals(reqCxt.StopID.Value));
                }
                else
                {
                    // Any RequestLevel other than "All", "Route" or "Stop", including null, falls
                    // through to filtering by StopObjectID.
                    optsQuery = ctx.StopObjectEvent.Where(x => x.StopObjectID.Value.Equals(reqCxt.StopObjectID.Value));
                }
                // The query runs here, before the context is disposed, so the returned list no
                // longer needs ctx.
                objResp = optsQuery.Distinct().ToList();
            }
            return objResp;
        }

        public IEnumerable<StopObjectEvent> Update(IEnumerable<StopObjectEvent> objs)
        {
            IEnumerable<StopObjectEvent> objsResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                foreach (StopObjectEvent curObj in objs)
                {
                    // Attaching and marking Modified makes SaveChanges write every column of each
                    // object without loading it first, so each object has to carry its key and its
                    // full set of values.
                    ctx.StopObjectEvent.Attach(curObj);
                    ctx.Entry(curObj).State = System.Data.Entity.EntityState.Modified;
                }
                // All objects are saved in one SaveChanges; an empty input writes 0 rows and
                // returns null.
                if (ctx.SaveChanges() > 0)
                {
                    objsResp = objs;
                }
            }
            return objsResp;
        }

        public int Delete(IEnumerable<int> lIDs)
        {
            int rowsAffected = 0;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                foreach (var curID in lIDs)
                {
                    // EventID is a long, so each int ID is widened before the comparison; IDs with
                    // no matching row are skipped.
                    StopObjectEvent curObj = ctx.StopObjectEvent.Where(p => p.EventID.Value.Equals((long)curID)).SingleOrDefault();
                    if (curObj != null)
                    {
                        ctx.StopObjectEvent.Remove(curObj);
                        // Each removal is saved on its own and rowsAffected takes the count of
                        // that save, so the result is the count of the last save that ran, or 0 if
                        // no ID matched.
                        rowsAffected = ctx.SaveChanges();
                    }
                }
            }

            return rowsAffected;
        }

        public bool DeleteAll(RequestContext reqCxt)
        {
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // Without a RouteID nothing is deleted, yet the method still returns true.
                if (reqCxt.RouteID.HasValue)
                {
                    // ExecuteSqlCommand turns {0} into a SQL parameter and runs the delete
                    // directly, outside the change tracker, removing every event of the route
                    // whatever its IsActive value.
                    ctx.Database.ExecuteSqlCommand("delete from StopObjectEvent where routeid = {0}", reqCxt.RouteID.Value);
                }
            }
            return true;
        }
    }
}
