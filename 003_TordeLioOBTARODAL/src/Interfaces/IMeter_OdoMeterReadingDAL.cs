/*
 * Declares update, create, delete, lookup by example entity and RequestContext reads for
 * OdoMeterReading records; unlike several meter interfaces, it has no GetAll.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_OdoMeterReadingDAL
    {
        /// <summary>
        /// Void bulk update.
        /// </summary>
        void UpdateMany(IEnumerable<OdoMeterReading> objs);
        /// <summary>
        /// Both flags are optional and default to false.
        /// </summary>
        IEnumerable<OdoMeterReading> CreateMany(IEnumerable<OdoMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OdoMeterReading Create(OdoMeterReading objs);
        /// <summary>
        /// Removes one entity and returns a bool.
        /// </summary>
        bool Delete(OdoMeterReading obj);
        OdoMeterReading GetEntityFromDB(OdoMeterReading objs);
        IEnumerable<OdoMeterReading> GetMany(RequestContext reqCxt);
    }
}
