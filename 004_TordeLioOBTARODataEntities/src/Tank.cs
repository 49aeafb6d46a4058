/*
 * Plain record describing one tank at a stop: ids, product and tank type, an IsActive flag held as
 * a nullable long, coordinates, name and disposition.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class Tank
    {
        public long PK { get; set; }
        public long? TankID { get; set; }
        public long? IsActive { get; set; }
        public long? ProductTypeID { get; set; }
        public long? StopID { get; set; }
        public long? TankType { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public string TankName { get; set; }
        public string Disposition { get; set; }
    }
}
