/*
 * Declares create, read, update and identifier-based delete operations for StringReading records,
 * in the same shape as the other custom reading interfaces.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface ICustomStringReadingsDAL
    {
        /// <summary>
        /// The restore and sync flags are optional and default to false.
        /// </summary>
        IEnumerable<StringReading> CreateMany(IEnumerable<StringReading> objs, bool isFromRestore = false, bool isFromSync = false);
        StringReading Create(StringReading objs);
        /// <summary>
        /// Reads by the owning CustomReading rather than by a RequestContext.
        /// </summary>
        IEnumerable<StringReading> GetEntitiesFromDB(CustomReading objs);
        IEnumerable<StringReading> GetMany(RequestContext reqCxt);
        IEnumerable<StringReading> UpdateMany(IEnumerable<StringReading> objs);
        /// <summary>
        /// Removes records by long identifiers and reports a bool.
        /// </summary>
        bool DeleteMany(IEnumerable<long> rctx);
    }
}
