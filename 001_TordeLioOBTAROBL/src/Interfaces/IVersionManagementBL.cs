/*
 * Contract for creating, fetching, updating and deleting Version entities, with each result
 * wrapped in an OBTAROApiResult.
 */
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.DataEntities;
using System;

namespace TordeLio.OBTARO.BL.Interfaces
{
    public interface IVersionManagementBL
    {
        OBTAROApiResult<DataEntities.Version> Create(DataEntities.Version obj);
        OBTAROApiResult<DataEntities.Version> GetEntityFromDB(string versionNumber);
        /// <summary>
        /// Overload with no argument; which Version it returns is left to the implementing class.
        /// </summary>
        OBTAROApiResult<DataEntities.Version> GetEntityFromDB();
        OBTAROApiResult<DataEntities.Version> Update(DataEntities.Version obj);
        OBTAROApiResult<int> Delete(DataEntities.Version obj);
    }
}
