using System.Linq;

namespace TordeLio.OBTARO.Model.ModelExt
{
    /// <summary>
    /// Public fields, not properties, each holding an already ordered sequence; all start null.
    /// </summary>
    public class BulkAddEventFilteredRecords
    {
        public IOrderedEnumerable<TordeLio.OBTARO.DataEntities.StopObject> StopObjectList;
        public IOrderedEnumerable<TordeLio.OBTARO.DataEntities.Stop> StopList;
        public IOrderedEnumerable<TordeLio.OBTARO.DataEntities.Route> RouteList;
    }
}
