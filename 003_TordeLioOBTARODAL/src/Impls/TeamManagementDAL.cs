/*
 * Treats the Teams table as one set: CreateMany replaces every stored team with the given teams
 * inside one database transaction, and GetMany returns all stored teams.
 */
using TordeLio.OBTARO.DAL.Interfaces;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Model.Model;

namespace TordeLio.OBTARO.DAL.Impls
{
    public class TeamManagementDAL : ITeamsManagementDAL
    {
        #region ITeamsManagementDAL Members

        public IEnumerable<Teams> CreateMany(IEnumerable<Teams> objs)
        {
            IEnumerable<Teams> objsResp = null;

            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            using (System.Data.Entity.DbContextTransaction tx = ctx.Database.BeginTransaction())
            {
                // Each stored team is marked for removal so the table ends up holding only the new
                // set.
                foreach (Teams curObj in ctx.Teams)
                {
                    ctx.Teams.Remove(curObj);
                }
                // This first save runs inside the transaction; if inserting fails later, the
                // removal is rolled back.
                ctx.SaveChanges();

                foreach (Teams curObj in objs.ToList())
                {
                    ctx.Entry(curObj).State = System.Data.Entity.EntityState.Added;
                    ctx.Teams.Add(curObj);
                }
                // With an empty input this save writes 0 rows, so null is returned while the
                // earlier removal is still committed.
                if (ctx.SaveChanges() > 0)
                {
                    objsResp = objs;
                }
                // Commit runs only after both saves succeed; an exception before it leaves the
                // transaction uncommitted when tx is disposed.
                tx.Commit();
            }
            return objsResp;
        }

        public IEnumerable<Teams> GetMany()
        {
            IEnumerable<Teams> objResp = null;
            using (OBTARO.Model.Model.mainEntities ctx = new OBTARO.Model.Model.mainEntities())
            {
                objResp = ctx.Teams.Select(x => x).Distinct().ToList();
            }
            return objResp;
        }
        #endregion
    }
}
