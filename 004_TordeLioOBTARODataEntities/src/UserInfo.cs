/*
 * Holds one user's id, name and filter settings string, plus four nullable dates recording when
 * separate groups of data were last synced.
 */
namespace TordeLio.OBTARO.DataEntities
{
    using System;

    public class UserInfo
    {
        public long PK { get; set; }

        public DateTime? GPSLocationDataSyncDate { get; set; }
        public DateTime? MetaDataLastSyncDate { get; set; }
        public DateTime? TicketPurchaserSyncDate { get; set; }
        public DateTime? TicketTransporterSyncDate { get; set; }


        public long? UserID { get; set; }


        public string UserName { get; set; } 

        public string FilterSettings { get; set; }

    }
}
