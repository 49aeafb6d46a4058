using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ITicketImageService
    {
        /// <summary>
        /// Item1 reports success and Item2 carries a message, rather than an OBTAROApiResult.
        /// </summary>
        Tuple<bool, string> UploadImage(TicketImagePointer tktImgPtr);
        /// <summary>
        /// Results are limited to routeID and the window from lastSyncDate to toDate; uName is
        /// passed through as given.
        /// </summary>
        OBTAROApiResult<System.Collections.Generic.IEnumerable<TicketImagePointer>> GetImageList(long routeID, DateTime lastSyncDate, DateTime toDate, string uName);
        OBTAROApiResult<bool> DownloadImage(TicketImagePointer tktImgPtr);
    }
}
