/*
 * Adds a list of StopTotalAttributeInfo entries, which old-style computation expects.
 */
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.StopTotals
{
    public class OldStopTotalParams : BaseStopTotalParams
    {
        public List<StopTotalAttributeInfo> StpTotAttrs { get; set; }
    }
}
