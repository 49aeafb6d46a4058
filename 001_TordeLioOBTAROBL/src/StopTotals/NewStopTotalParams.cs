/*
 * Adds a list of StopTotalInfo entries to the shared stop-total parameters.
 */
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.StopTotals
{
    public class NewStopTotalParams : BaseStopTotalParams
    {
        public List<StopTotalInfo> NewStpTotInfo { get; set; }
    }
}
