/*
 * Stores and reads Tank rows, opening a fresh mainEntities context in each method. Batch creation
 * first loads the stored tanks for the incoming TankIDs and inserts only TankID and StopID pairs
 * not yet stored, so sending the same batch again adds no rows. Reads return active tanks for one
 * TankID, and the down check reads the stop object table rather than Tank.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TordeLio.OBTARO.Common.Requests;
using System.ComponentModel;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class TankObjectDAL : ITank_TankManagementDAL
    {

        public IEnumerable<Tank> CreateMany(IEnumerable<Tank> objs)
        {
            IEnumerable<Tank> objsResp = null;

            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // Only the TankIDs are gathered so the stored rows come back in one query;
                // AsNoTracking keeps them apart from the new entities tracked below.
                List<long?> objectIDs = objs.Select(x => x.TankID).ToList();

                List<Tank> fromDB = ctx.Tank.AsNoTracking().Where(x => objectIDs.Contains(x.TankID.Value)).ToList();

                foreach (Tank curObj in objs.ToList())
                {
                    // A tank counts as stored only when both TankID and StopID match: with (5,
                    // stop 1) stored, input (5, stop 1) is skipped and (5, stop 2) is added.
                    if (fromDB.Where(x => x.TankID.Equals(curObj.TankID)
                    && x.StopID.Equals(curObj.StopID)).ToList().Count == 0)
                    {
                        ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                        ctx.Tank.Add(curObj);
                    }
                }
                // When every tank is already stored nothing is saved and null is returned.
                if ( ctx.SaveChanges() > 0)
                {
                    objsResp = objs;
                }
            }
            return objsResp;
        }

        public Tank Create(Tank curObj)
        {
            Tank objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                ctx.Tank.Add(curObj);
                if (ctx.SaveChanges() > 0)
                {
                    objResp = curObj;
                }
            }
            return objResp;
        }

        /// <summary>
        /// A tank is down when its stop object (type 3) carries the IsObjectDown flag, the flag the
        /// program sets on stop objects that are down.
        /// </summary>
        public bool IsTankDown(long tankID)
        {
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                // tankID is compared with StopObjectID, not with Tank.TankID; Any yields false
                // when no such stop object exists.
                return ctx.StopObject.Any(x => x.StopObjectID == tankID && x.StopObjectTypeID == (long)SLStopObjectTypes.FETTANKMASTER && x.IsObjectDown == 1);
            }
        }

        [DescriptionAttribute("Filters - TankID + IsActive")]
        public IEnumerable<Tank> GetMany(RequestContext reqCxt)
        {
            IEnumerable<Tank> objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {

                // Only rows with IsActive equal to 1 are returned.
                objResp =  ctx.Tank.Where(x => x.TankID.Value.Equals(reqCxt.TankID.Value) && x.IsActive.Value.Equals(1)).Distinct().ToList();
            }
            return objResp;
        }
    }
}
