/*
 * Holds one stop total attribute as plain settable properties with no behavior: a formula string,
 * display and internal names, and optional stop and attribute ids.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class StopTotalAttributeInfo
    {
        public long PK { get; set; }
        public long? StopTotalAttributeID { get; set; }
        public string CalculationFormula { get; set; }
        public string StopTotalDISPLAYName { get; set; }
        public string StopTotalName { get; set; }
        public long? StopID { get; set; }
    }
}
