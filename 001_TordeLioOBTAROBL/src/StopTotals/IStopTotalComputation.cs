/*
 * Contract turning a BaseStopTotalParams into a list of StopTotalValue results wrapped in an
 * OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.StopTotals
{
    public interface IStopTotalComputation
    {
        OBTAROApiResult<List<StopTotalValue>> ComputeStopTotals(BaseStopTotalParams stpTotalParams); 
    }
}
