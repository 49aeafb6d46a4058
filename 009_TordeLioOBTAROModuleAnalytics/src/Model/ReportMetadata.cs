using System.Collections.Generic;

namespace TordeLio.OBTAROModule.Analytics.Model
{
    /// <summary>
    /// One report read from ReportQueries.xml: its query, the parameters found in the query, and
    /// the columns that make its x axis, y axes and grouping.
    /// </summary>
    public class ReportMetadata
    {
        public string ReportName { get; set; }
        public string ReportQuery { get; set; }
        public string XAxis { get; set; }
        public string ObjType { get; set; }
        public List<string> YAxes { get; set; }
        public List<string> GroupingProps { get; set; }
        public List<ReportParameter> Parameters { get; set; }
    }
}
