using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.Model;
using TordeLio.OBTARO.Model.ModelExt;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Business-layer contract for reading types, including unsynced and not-ready counts.
    /// </summary>
    public interface IReadingTypeManagementBL
    {
        /// <summary>
        /// Bulk creation of child reading types
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        OBTAROApiResult<IEnumerable<ReadingType>> CreateMany(IEnumerable<ReadingType> objs);
        /// <summary>
        /// Bulk update of ReadingTypes 
        /// </summary>
        /// <param name="objs"></param>
        /// <returns>Updated ReadingType values</returns>
        OBTAROApiResult<IEnumerable<ReadingType>> Update(IEnumerable<ReadingType> objs);

        /// <summary>
        /// Gets the parent reading types.
        /// </summary>
        /// <param name="objs">A collection of child reading types</param>
        /// <returns>A collection of parent reading types</returns>
        OBTAROApiResult<IEnumerable<ReadingType>> GetParentReadingTypes(IEnumerable<ReadingType> objs);

        /// <summary>
        /// To get reading type values for an object. For Tank, meter, route, stop etc.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>The readings for an object.</returns>
        OBTAROApiResult<IEnumerable<ReadingType>> GetReadingTypes(OBTAROBaseObject obj);

        /// <summary>
        /// Returns every reading type with no filter, unlike GetReadingTypes, which takes an
        /// object.
        /// </summary>
        OBTAROApiResult<IEnumerable<ReadingType>> GetAllReadingTypes();

        /// <summary>
        /// Get the unsynced record count.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <returns></returns>
        OBTAROApiResult<object> GetUnSyncedRecordCount(RequestContext ctx);
        /// <summary>
        /// Gets the un synced image count.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <returns></returns>
        OBTAROApiResult<object> GetUnSyncedImageCount(RequestContext ctx);
        /// <summary>
        /// Gets the not ready for synced records count.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <returns></returns>
        OBTAROApiResult<List<UnsyncedReadingDetails>> GetNotReadyForSyncCount(RequestContext ctx);
        /// <summary>
        /// Returns nothing, so a caller cannot tell whether setting the child reading type flags
        /// succeeded.
        /// </summary>
        void SetFlagForChildReadingTypes();
        /// <summary>
        /// Returns nothing as well, so failures are not reported to the caller.
        /// </summary>
        void SetWellReadingTypeFlag();
    }
}
