/*
 * Declares only creation and reads for OrficeHRCoefficientMeterReading records, so it offers no
 * update or delete.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_OrficeHRCoefficientMeterReadingDAL
    {
        /// <summary>
        /// isFromRestore and isFromSync default to false.
        /// </summary>
        IEnumerable<OrficeHRCoefficientMeterReading> CreateMany(IEnumerable<OrficeHRCoefficientMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OrficeHRCoefficientMeterReading Create(OrficeHRCoefficientMeterReading objs);
        /// <summary>
        /// Uses an example entity as the lookup key and returns one record.
        /// </summary>
        OrficeHRCoefficientMeterReading GetEntityFromDB(OrficeHRCoefficientMeterReading objs);
        /// <summary>
        /// RequestContext-based read that yields a sequence.
        /// </summary>
        IEnumerable<OrficeHRCoefficientMeterReading> GetMany(RequestContext reqCxt);
    }
}
