/*
 * Stores and reads TankStrapping rows, each tied to a route, opening a fresh mainEntities context
 * in each method. Creation has two paths: a restore path that bulk-inserts the batch without
 * checks, and a normal path that checks each row against the database and adds only the missing
 * ones. Reads either start from a tank stop object and follow its TankStrappingID, or filter
 * directly by TankStrappingID and route.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TordeLio.OBTARO.Common.Requests;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class TankStrappingObjectDAL : ITankStrappingManagementDAL
    {

        public IEnumerable<TankStrapping> CreateMany(IEnumerable<TankStrapping> objs, bool isFromRestore = false)
        {

            IEnumerable<TankStrapping> objsResp = null;

            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // In restore mode no duplicate check is made and the method returns at once,
                // before any SaveChanges on ctx.
                if (isFromRestore)
                {
                    DataUtils.BulkInsert<TankStrapping>(objs, "TankStrapping");
                    objsResp = objs;
                    return objsResp;
                }


                foreach (TankStrapping curObj in objs.ToList())
                {
                    // A row counts as already stored when TankStrappingID, StrappingID and RouteID
                    // all match; the check queries the database once for each incoming row.
                    if (ctx.TankStrapping.AsNoTracking().Where(x => x.TankStrappingID.Value.Equals(curObj.TankStrappingID.Value)
                        && x.StrappingID.Value.Equals(curObj.StrappingID.Value)
                         && x.RouteID.Value.Equals(curObj.RouteID.Value)).AsQueryable().ToList().Count == 0)
                    {
                        ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        ctx.TankStrapping.Add(curObj);
                    }
                }
                // If every row was already stored nothing is saved and null is returned.
                if (ctx.SaveChanges() > 0)
                {
                    objsResp = objs;
                }
            }
            return objsResp;
        }

        public TankStrapping Create(TankStrapping curObj)
        {
            TankStrapping objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {

                ctx.TankStrapping.Add(curObj);
                if (ctx.SaveChanges() > 0)
                {
                    objResp = curObj;
                }
            }
            return objResp;
        }

        public IEnumerable<TankStrapping> GetMany(RequestContext rctx)
        {
            IEnumerable<TankStrapping> objsResp = new List<TankStrapping>();



        using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // Stop objects of type 3 are joined to strappings through their shared
                // TankStrappingID; the empty list set above is always replaced by this result.
                objsResp = (from so in ctx.StopObject
                            join tstrp in ctx.TankStrapping on so.TankStrappingID equals tstrp.TankStrappingID
                            where so.StopObjectID.Value.Equals(rctx.StopObjectID.Value) && so.StopObjectTypeID.Value.Equals(3)
                            && (rctx.RouteID == null || tstrp.RouteID.Value.Equals(rctx.RouteID.Value))
                            select tstrp).Distinct().ToList();
            }
            return objsResp;
        }
        public IEnumerable<TankStrapping> GetManyByStrappingID(RequestContext reqCxt)
        {
            IEnumerable<TankStrapping> objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // Both TankStrappingID and RouteID are used as filters, with no null check on
                // RouteID as GetMany has.
                objResp = ctx.TankStrapping.Where(x => x.TankStrappingID.Value.Equals(reqCxt.TankStrappingID.Value) && x.RouteID.Value.Equals(reqCxt.RouteID.Value)).Distinct().ToList();
            }
            return objResp;
        }
    }
}
