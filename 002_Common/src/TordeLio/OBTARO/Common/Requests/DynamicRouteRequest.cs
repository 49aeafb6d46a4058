using System;

namespace TordeLio.OBTARO.Common.Requests
{
    /// <summary>
    /// Asks the server to order the stops of the given routes for one day; teamId -1 means no
    /// team.
    /// </summary>
    public class DynamicRouteRequest
    {
        public int UserID { get; set; }

        public DateTime DynamicRouteForDate { get; set; }

        public string RouteIDsCSV { get; set; }

        public long teamId { get; set; }
    }
}
