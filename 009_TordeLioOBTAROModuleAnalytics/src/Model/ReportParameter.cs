namespace TordeLio.OBTAROModule.Analytics.Model
{
    /// <summary>
    /// A parameter of a report query (written @Name in the query) and the value put in its place.
    /// </summary>
    public class ReportParameter
    {
        public string ParameterName { get; set; }
        public ParamTypes ParameterType { get; set; }
        public object ParameterValue { get; set; }
    }
}
