using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using System.Collections.Generic;
using System.Linq;
namespace TordeLio.OBTARO.DAL.Impls
{
    public class LookupDAL : ILookupDAL
    {
        #region Public Method
        /// <summary>
        /// Get all lookup
        /// </summary>
        /// <returns>List of <see cref="Lookup"/></returns>
        public IEnumerable<Lookup> GetAllLookups()
        {
            IEnumerable<Lookup> result = new List<Lookup>();
            using (mainEntities _context = new mainEntities())
            {
                // ToList loads the rows before the context is disposed, so the returned list can
                // be used after the using block ends.
                result = _context.Lookup.ToList();
            }
            return result;
        }
        /// <summary>
        /// Create many lookups
        /// </summary>
        /// <param name="objs">a list of <see cref="Lookup"/></param>
        public IEnumerable<Lookup> CreateMany(IEnumerable<Lookup> objs)
        {
            IEnumerable<Lookup> result = null;
            using (mainEntities _mainEntities = new mainEntities())
            {
                // The rows are written through DataUtils.BulkInsert into the "Lookup" table. The
                // same sequence that was passed in is returned.
                DataUtils.BulkInsert<Lookup>(objs, "Lookup");
                result = objs;
            };
            return result;
        }
        /// <summary>
        /// Get tank ID from lookup ID
        /// </summary>
        /// <param name="lookupID">Lookup ID</param>
        /// <returns>An instance id of <see cref="Tank"/></returns>
        public long? GetTankIDFromLookup(long lookupID)
        {
            long? result = new long?(-1L);
            using (mainEntities _context = new mainEntities())
            {
                IQueryable<Lookup> lookups = _context.Lookup;
                IQueryable<Tank> tanks = _context.Tank;

                // Lookups join to tanks by LookupName equal to TankName. Distinct collapses a tank
                // ID repeated by several matching rows. Without a match, FirstOrDefault yields the
                // default of TankID's type, so the -1 set above is always replaced.
                result = (from x in lookups
                          join y in tanks on x.LookupName equals y.TankName
                          where x.LookupID == lookupID
                          select y.TankID).Distinct().ToList().FirstOrDefault();
            }
            return result;
        }
        /// <summary>
        /// Get Lookup ID from tank name
        /// </summary>
        /// <param name="tankName">Tank name</param>
        /// <returns>Lookup ID</returns>
        public long? GetLookupIDFromTankName(string tankName)
        {
            long? result = new long?(-1L);
            using (mainEntities _context = new mainEntities())
            {
                // Both sides are lowercased, so the tank name matches regardless of case. The join
                // itself still compares LookupName to TankName directly. Without a match, the -1
                // set above is replaced by the default of LookupID's type.
                result = (from x in _context.Lookup
                          join y in _context.Tank on x.LookupName equals y.TankName
                          where y.TankName.ToLower().Equals(tankName.ToLower())
                          select x.LookupID).Distinct().ToList().FirstOrDefault();
            }
            return result;
        }
        /// <summary>
        /// Get lookup
        /// </summary>
        /// <param name="lookupSetID">Lookup set ID</param>
        /// <returns>List of <see cref="Lookup"/></returns>
        public IEnumerable<Lookup> GetLookupBySetID(long lookupSetID)
        {
            IEnumerable<Lookup> result = null;
            using (mainEntities _context = new mainEntities())
            {
                // Only lookups whose LookupSetID equals the given set ID are returned, as a list
                // loaded before disposal.
                result = _context.Lookup.Where(x => x.LookupSetID.Value.Equals(lookupSetID)).ToList();
            }
            return result;
        }
        #endregion
    }
}
