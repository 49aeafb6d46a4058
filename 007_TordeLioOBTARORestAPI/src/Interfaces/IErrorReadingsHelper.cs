/*
 * Declares the contract for fetching error readings for a request context; teamId defaults to -1
 * when omitted, and results come wrapped in OBTAROApiResult.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.RestAPI.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.DataEntities;

    public interface IErrorReadingsHelper
    {
        OBTAROApiResult<IEnumerable<ErrorReading>> GetErrorRecords(RequestContext ctx, long teamId = -1);
    }
}
