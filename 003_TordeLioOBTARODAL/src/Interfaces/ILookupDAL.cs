/*
 * Declares bulk creation and reads for Lookup records, plus two conversions between lookup and
 * tank identifiers.
 */
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;
using System.Linq;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface ILookupDAL
    {
        IEnumerable<Lookup> CreateMany(IEnumerable<Lookup> obj);
        IEnumerable<Lookup> GetAllLookups();
        IEnumerable<Lookup> GetLookupBySetID(long lookupSetID);
        /// <summary>
        /// Returns long?, so callers must handle a null result.
        /// </summary>
        long? GetTankIDFromLookup(long lookupID);
        /// <summary>
        /// Takes a tank name string and also returns a nullable long.
        /// </summary>
        long? GetLookupIDFromTankName(string tankName);
    }
}
