/*
 * Plain purchaser record: optional ids and a display name.
 */
namespace TordeLio.OBTARO.DataEntities
{
    public class TicketPurchaser
    {
        public long PK { get; set; }
        public long? PurchaserID { get; set; }
        public long? PurchaserSourceID { get; set; }
        public string PurchaserName { get; set; }
    }
}
