/*
 * Declares creation and RequestContext reads for ErrorReading records, plus a bulk delete keyed by
 * route identifiers.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IErrorReadingDAL
    {
        /// <summary>
        /// Only a restore flag, defaulting to false, is offered here; there is no sync flag.
        /// </summary>
        IEnumerable<ErrorReading> CreateMany(IEnumerable<ErrorReading> objs, bool isFromRestore = false);
        ErrorReading Create(ErrorReading objs);
        IEnumerable<ErrorReading> GetMany(RequestContext rctx);
        /// <summary>
        /// Route identifiers arrive as one string, not a collection.
        /// </summary>
        bool DeleteAll(string routeIds);
    }
}
