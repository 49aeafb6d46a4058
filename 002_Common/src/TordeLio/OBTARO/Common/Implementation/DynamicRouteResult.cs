/*
 * Holds a route's ID, its modification time and its stops as IDs parsed in order from a
 * comma-separated string, e.g. "12,7,30" gives [12, 7, 30].
 */
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.Common.Implementation
{
    public class DynamicRouteResult
    {
        public List<long> StopIDsInOrder { get; private set; }
        public string StopIDsOrderString { get; set; }
        public long RouteID { get; set; }
        public DateTime RouteModifiedDate { get; set; }
        public DynamicRouteResult(string orderedStopString, long routeID, DateTime routeModifiedOn)
        {
            RouteID = routeID;
            RouteModifiedDate = routeModifiedOn;
            StopIDsInOrder = new List<long>();
            // Split keeps empty pieces, so an empty string or a trailing comma makes
            // Convert.ToInt64 throw.
            var orderedStops = orderedStopString.Split(',');

            foreach (var v in orderedStops)
            {
                StopIDsInOrder.Add(Convert.ToInt64(v));
            }
        }
    }
}
