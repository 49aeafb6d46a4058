/*
 * Plain record describing one well at a stop: ids for producing method, status, product and well
 * type, coordinates, name and two producing method strings.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class Well
    {
        public long PK { get; set; }
        /// <summary>
        /// IsActive is a nullable long, not a bool, so null, zero and any other number can appear.
        /// </summary>
        public long? IsActive { get; set; }
        public long? ProducingMethodID { get; set; }
        public long? ProducingStatusID { get; set; }
        public long? ProductTypeID { get; set; }
        public long? StopID { get; set; }
        public long? WellID { get; set; }
        public long? WellTypeID { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public string WellName { get; set; }
        public long? WellObjectTypeID { get; set; }
        public string ProducingMethodName { get; set; }
        public string ProducingMethodStatus { get; set; }
    }
}
