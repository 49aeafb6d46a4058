/*
 * Declares the ReadingType data-access contract: bulk create and update, full and ID-based reads,
 * parent lookup, delete by int IDs, and unsynced-record and unsynced-image counters. Two
 * parameterless void methods set flags.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IReadingTypeManagementDAL
    {

        IEnumerable<ReadingType> Create(IEnumerable<ReadingType> objs);

        IEnumerable<ReadingType> Update(IEnumerable<ReadingType> objs);

        IEnumerable<ReadingType> GetAllReadingTypes();

        /// <summary>
        /// Both unsynced counters return object, so callers must cast the result to use it as a
        /// number.
        /// </summary>
        object GetUnSyncedRecordCount(RequestContext ctx);
        object GetUnSyncedImageCount(RequestContext ctx);

        /// <summary>
        /// Unlike the counters above, this returns a typed List of UnsyncedReadingDetails.
        /// </summary>
        List<UnsyncedReadingDetails> GetNotReadyForSyncRecordCount(RequestContext ctx);

        int Delete(IEnumerable<int> lIDs);

        ReadingType GetReadingTypeByID(RequestContext reqCxt);
        /// <summary>
        /// Takes a sequence of ReadingType and returns a sequence of ReadingType.
        /// </summary>
        IEnumerable<ReadingType> GetParentReadingTypes(IEnumerable<ReadingType> objs);

        /// <summary>
        /// Neither flag setter takes arguments nor returns a value.
        /// </summary>
        void SetFlagForChildReadingTypes();
        void SetWellReadingTypeFlag();
    }
}
