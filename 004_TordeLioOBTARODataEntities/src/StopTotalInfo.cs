/*
 * Plain property bag for one stop total: optional stop link, formula, display and internal names,
 * and a ShowInEOR flag held as a nullable long.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class StopTotalInfo
    {
        public long PK { get; set; }
        public long? StopTotalID { get; set; }
        public long? StopID   { get; set; }
        public long? ShowInEOR   { get; set; }
        public string Formula   { get; set; }
        public string DisplayName   { get; set; }
        public string Name   { get; set; }
    }
}
