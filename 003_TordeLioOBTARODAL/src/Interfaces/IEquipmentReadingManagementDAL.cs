/*
 * Declares create, read, update and delete operations for EquipmentReading records, including an
 * unfiltered GetAll and lookup by example entity.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IEquipmentReadingManagementDAL
    {
        /// <summary>
        /// Returns void, so callers get no updated entities back.
        /// </summary>
        void UpdateMany(IEnumerable<EquipmentReading> objs);
        /// <summary>
        /// Both flags are optional and default to false.
        /// </summary>
        IEnumerable<EquipmentReading> CreateMany(IEnumerable<EquipmentReading> objs, bool isFromRestore = false, bool isFromSync = false);
        EquipmentReading Create(EquipmentReading objs);
        /// <summary>
        /// Deletes one entity and answers with a bool.
        /// </summary>
        bool Delete(EquipmentReading obj);
        /// <summary>
        /// Takes an EquipmentReading as the lookup key and returns a single EquipmentReading.
        /// </summary>
        EquipmentReading GetEntityFromDB(EquipmentReading objs);
        IEnumerable<EquipmentReading> GetMany(RequestContext rctx);
        IEnumerable<EquipmentReading> GetAll();
    }
}
