/*
 * Request payload for a sync call, holding user and route ids, a date range and a loosely typed
 * SyncData body.
 */
using System;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class SyncDataRequest
    {
        public string sssid { get; set; }

        public string UserName { get; set; }

        public string TckID { get; set; }

        public long RouteID { get; set; }

        public long UserID { get; set; }

        /// <summary>
        /// StartDate and EndDate are strings, unlike ForDate and LastSyncDate, so nothing here
        /// checks their format.
        /// </summary>
        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public Int32? StopID { get; set; }

        public DateTime? ForDate { get; set; }

        public DateTime? LastSyncDate { get; set; }

        public object SyncData { get; set; }
    }
}
