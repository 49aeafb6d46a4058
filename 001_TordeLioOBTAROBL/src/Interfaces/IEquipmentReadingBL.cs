/*
 * Declares update, create, delete and read operations for EquipmentReading. CreateMany carries
 * optional restore and sync flags. GetEntityFromDB takes an EquipmentReading as its lookup
 * argument and returns a single record.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.BL.Interfaces
{
    /// <summary>
    /// Delete returns a plain bool while the other members wrap their results in OBTAROApiResult.
    /// </summary>
    public interface IEquipmentReadingBL
    {
        OBTAROApiResult<bool> UpdateMany(IEnumerable<EquipmentReading> objs);
        /// <summary>
        /// Both flags default to false, so a sync caller can set only isFromSync by naming it.
        /// </summary>
        OBTAROApiResult<IEnumerable<EquipmentReading>> CreateMany(IEnumerable<EquipmentReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OBTAROApiResult<EquipmentReading> Create(EquipmentReading objs);
        bool Delete(EquipmentReading obj);
        OBTAROApiResult<EquipmentReading> GetEntityFromDB(EquipmentReading objs);
        OBTAROApiResult<IEnumerable<EquipmentReading>> GetMany(RequestContext reqCxt);
        /// <summary>
        /// GetAll takes no filter, while GetMany narrows its results through a RequestContext.
        /// </summary>
        OBTAROApiResult<IEnumerable<EquipmentReading>> GetAll();
    }
}
