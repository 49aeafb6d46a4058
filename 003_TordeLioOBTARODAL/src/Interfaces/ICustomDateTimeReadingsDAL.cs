/*
 * Declares bulk and single create, read, update and identifier-based delete operations for
 * DateReading records, matching the shape of the other custom reading interfaces.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface ICustomDateTimeReadingsDAL
    {
        /// <summary>
        /// isFromRestore and isFromSync are optional and default to false.
        /// </summary>
        IEnumerable<DateReading> CreateMany(IEnumerable<DateReading> objs, bool isFromRestore = false, bool isFromSync = false);
        DateReading Create(DateReading objs);
        /// <summary>
        /// Reads by a parent CustomReading, so callers need that parent object rather than a
        /// RequestContext.
        /// </summary>
        IEnumerable<DateReading> GetEntitiesFromDB(CustomReading objs);
        IEnumerable<DateReading> GetMany(RequestContext reqCxt);
        IEnumerable<DateReading> UpdateMany(IEnumerable<DateReading> objs);
        /// <summary>
        /// Unlike the create and update methods, this takes long identifiers and returns only a
        /// bool.
        /// </summary>
        bool DeleteMany(IEnumerable<long> rctx);
    }
}
