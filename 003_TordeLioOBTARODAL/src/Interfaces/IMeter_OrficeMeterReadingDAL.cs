/*
 * Declares creation and reads for OrficeMeterReading records, without update or delete members.
 */
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.DataEntities;
using System.Collections.Generic;

namespace TordeLio.OBTARO.DAL.Interfaces
{
    public interface IMeter_OrficeMeterReadingDAL
    {
        /// <summary>
        /// The optional restore and sync flags both default to false.
        /// </summary>
        IEnumerable<OrficeMeterReading> CreateMany(IEnumerable<OrficeMeterReading> objs, bool isFromRestore = false, bool isFromSync = false);
        OrficeMeterReading Create(OrficeMeterReading objs);
        /// <summary>
        /// Takes an OrficeMeterReading as its key and returns a single record.
        /// </summary>
        OrficeMeterReading GetEntityFromDB(OrficeMeterReading objs);
        IEnumerable<OrficeMeterReading> GetMany(RequestContext reqCxt);
    }
}
