using System.Linq;

namespace TordeLio.OBTARO.Model.ModelExt
{
    /// <summary>
    /// Public properties (a view binds them), each holding an already ordered sequence; all start null.
    /// </summary>
    public class BulkAddEventFilteredRecords
    {
        public IOrderedEnumerable<TordeLio.OBTARO.DataEntities.StopObject> StopObjectList { get; set; }
        public IOrderedEnumerable<TordeLio.OBTARO.DataEntities.Stop> StopList { get; set; }
        public IOrderedEnumerable<TordeLio.OBTARO.DataEntities.Route> RouteList { get; set; }
    }
}
