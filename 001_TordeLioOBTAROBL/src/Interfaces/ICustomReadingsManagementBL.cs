/*
 * Declares the full set of operations on CustomReading: create, bulk create, update, delete,
 * single and bulk reads, a clear, and a previous-reading lookup. Each call returns an
 * OBTAROApiResult. The wrapped types differ: UpdateMany carries a bool, while Delete and
 * ClearCustReadings carry an int.
 */
using System;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface ICustomReadingsManagementBL
    {
        OBTAROApiResult<bool> UpdateMany(IEnumerable<CustomReading> objs);
        /// <summary>
        /// Both flags are optional and false by default, so a sync caller can set only isFromSync
        /// by using a named argument.
        /// </summary>
        OBTAROApiResult<IEnumerable<CustomReading>> CreateMany(IEnumerable<CustomReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<CustomReading> Create(CustomReading objs);
        OBTAROApiResult<int> Delete(IEnumerable<CustomReading> objs);
        OBTAROApiResult<CustomReading> GetEntityFromDB(CustomReading objs);
        OBTAROApiResult<IEnumerable<CustomReading>> GetMany(RequestContext reqCxt);
        OBTAROApiResult<IEnumerable<CustomReading>> GetAll();
        OBTAROApiResult<IEnumerable<CustomReading>> GetAllWellReadings();
        OBTAROApiResult<int> ClearCustReadings(CustomReading obj);
        /// <summary>
        /// Takes object id, object type id, a date and a reading entity id, and returns one
        /// CustomReading rather than a list.
        /// </summary>
        OBTAROApiResult<CustomReading> GetPreviousReading(long objectID, long objectTypeID, DateTime curreventDate, long readingEntityID);
    }

}
