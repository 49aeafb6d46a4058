/*
 * Declares the IntegerReading data-access contract, with the same create, read, update and delete
 * members as the other custom reading interfaces.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface ICustomIntegerReadingsDAL
    {
        /// <summary>
        /// Both flags default to false; a caller can name isFromSync alone and still leave
        /// isFromRestore false.
        /// </summary>
        IEnumerable<IntegerReading> CreateMany(IEnumerable<IntegerReading> objs, bool isFromRestore = false, bool isFromSync=false);
        IntegerReading Create(IntegerReading objs);
        /// <summary>
        /// Takes the owning CustomReading as its key and yields a sequence of IntegerReading.
        /// </summary>
        IEnumerable<IntegerReading> GetEntitiesFromDB(CustomReading objs);
        IEnumerable<IntegerReading> GetMany(RequestContext reqCxt);
        IEnumerable<IntegerReading> UpdateMany(IEnumerable<IntegerReading> objs);
        /// <summary>
        /// Removes by long identifiers and returns a bool.
        /// </summary>
        bool DeleteMany(IEnumerable<long> rctx);
    }
}
