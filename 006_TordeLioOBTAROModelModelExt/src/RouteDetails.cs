/*
 * Wraps a list of Route objects, created empty by the constructor.
 */
using System.Collections.Generic;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class RouteDetails
    {
        public RouteDetails()
        {
            Routes = new List<Route>();
        }
        public List<Route> Routes { get; set; }
    }
}
