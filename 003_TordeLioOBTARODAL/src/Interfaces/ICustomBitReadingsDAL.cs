/*
 * Declares create, read, update and delete operations for BitReading records. The other custom
 * reading interfaces here use the same member shape with a different entity type.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface ICustomBitReadingsDAL
    {
        /// <summary>
        /// Both flags are optional and default to false, so a call with only the sequence passes
        /// false for each.
        /// </summary>
        IEnumerable<BitReading> CreateMany(IEnumerable<BitReading> objs, bool isFromRestore = false, bool isFromSync = false);
        BitReading Create(BitReading objs);
        /// <summary>
        /// Keyed by a parent CustomReading rather than a RequestContext, and returns a sequence.
        /// </summary>
        IEnumerable<BitReading> GetEntitiesFromDB(CustomReading objs);
        IEnumerable<BitReading> GetMany(RequestContext reqCxt);
        IEnumerable<BitReading> UpdateMany(IEnumerable<BitReading> objs);
        /// <summary>
        /// Deletion takes bare long identifiers rather than entities and reports a bool.
        /// </summary>
        bool DeleteMany(IEnumerable<long> rctx);
    }
}
