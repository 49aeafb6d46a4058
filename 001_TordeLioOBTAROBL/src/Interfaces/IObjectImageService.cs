using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// ObjectImageService related methods
    /// </summary>
    public interface IObjectImageService
    {

        /// <summary>
        /// Uploads the image to repository
        /// </summary>
        /// <param name="objImgPtr">The object image PTR.</param>
        /// <returns></returns>
        Tuple<bool, string> UploadImage(ObjectImagePointer objImgPtr);

        /// <summary>
        /// Retrieves the image meta data for the given filters.
        /// </summary>
        /// <param name="routeID">The route identifier.</param>
        /// <param name="lastSyncDate">The last synchronize date.</param>
        /// <param name="toDate">To date.</param>
        /// <param name="uName">Name of the u.</param>
        /// <returns></returns>
        OBTAROApiResult<IEnumerable<ObjectImagePointer>> GetImageList(long routeID, DateTime lastSyncDate, DateTime toDate, string uName);

        /// <summary>
        /// Downloads the image from repository.
        /// </summary>
        /// <param name="objImgPtr">The object image PTR.</param>
        /// <returns></returns>
        OBTAROApiResult<bool> DownloadImage(ObjectImagePointer objImgPtr);
    }
}
