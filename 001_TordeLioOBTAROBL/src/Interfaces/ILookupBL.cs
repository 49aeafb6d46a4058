using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Lookups are created in bulk and read by set, by ID or through tank mappings.
    /// </summary>
    public interface ILookupBL
    {
        OBTAROApiResult<IEnumerable<Lookup>> CreateMany(IEnumerable<Lookup> objs);
        OBTAROApiResult<IEnumerable<Lookup>> GetAllLookups();
        OBTAROApiResult<IEnumerable<Lookup>> GetLookupBySetID(long lookupSetID);
        /// <summary>
        /// The two tank methods map in opposite directions, lookup ID to tank ID and tank name to
        /// lookup ID.
        /// </summary>
        OBTAROApiResult<long> GetTankIDFromLookupID(long lookupID);
        OBTAROApiResult<long> GetLookupIDFromTankName(string tankName);
    }
}
