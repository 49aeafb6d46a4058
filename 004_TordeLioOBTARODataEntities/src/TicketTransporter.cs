/*
 * Plain transporter record linked to a purchaser; unlike most flags in these entities, IsActive,
 * IsForWater and IsForOil are nullable bools.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class TicketTransporter
    {
        public long PK { get; set; }
        public long? PurchaserID { get; set; }
        public long? TransporterID { get; set; }
        public string TransporterName { get; set; }
        public bool? IsActive { get; set; }
        public bool? IsForWater { get; set; }
        public bool? IsForOil { get; set; }
    }
}
