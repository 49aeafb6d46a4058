/*
 * Routes old-style stop-total computation to CoreStopTotalComputation after casting the parameters
 * to OldStopTotalParams. Passing any other subclass makes the cast throw InvalidCastException.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.StopTotals
{
    public class OldStopTotalComputation : CoreStopTotalComputation
    {
        #region Public Methods

        public override OBTAROApiResult<List<StopTotalValue>> ComputeStopTotals(BaseStopTotalParams stpTotalParams)
        {
            return base.ComputeStopTotals((OldStopTotalParams)stpTotalParams);
        }

        #endregion Public Methods
    }
}
