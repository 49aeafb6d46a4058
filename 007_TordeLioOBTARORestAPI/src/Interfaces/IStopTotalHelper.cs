using System.Collections.Generic;
namespace TordeLio.OBTARO.RestAPI.Interfaces
{
    using TordeLio.OBTARO.Common.Requests;
    using TordeLio.OBTARO.Common.Responses;
    using TordeLio.OBTARO.DataEntities;

    /// <summary>
    /// Provides stop totals for a request context.
    /// </summary>
    public interface IStopTotalHelper
    {
        /// <summary>
        /// Results come wrapped in OBTAROApiResult, with one StopTotalValue per total.
        /// </summary>
        OBTAROApiResult<IEnumerable<StopTotalValue>> GetStopTotals(RequestContext ctx);
    }
}
